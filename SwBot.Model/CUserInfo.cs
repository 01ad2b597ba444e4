/*
 * Carries a user's name, a machine identifier and a raw byte block as one serializable object, all
 * set together by the constructor.
 */
using System;

namespace SwBot.Model
{
    /// <summary>
    /// class chứa thông tin về user khi đăng nhập với swbot
    /// </summary>
    [Serializable]
    public class CUserInfo
    {
        /// <summary>
        /// username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// mã mấy mac
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// Holds the caller's array by reference rather than a copy.
        /// </summary>
        public byte[] Stream { get; set; }

        /// <summary>
        /// Arguments are stored unchecked, so null values are kept as given.
        /// </summary>
        public CUserInfo(string username, string hardwareId, byte[] stream)
        {
            Username = username;
            HardwareId = hardwareId;
            Stream = stream;
        }
    }
}
