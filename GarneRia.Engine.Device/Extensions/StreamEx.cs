namespace GarneRia.Engine.Device.Extensions;

public static class StreamEx
{
    public static byte[] ToByteArray(this Stream stream)
    {
        // Reading as chunks then building the complete byte array 

        var buffer = new byte[1024 * 16];

        using var ms = new MemoryStream();
        var readBytes = 0;
        
        while ((readBytes = stream.Read(buffer, 0, buffer.Length)) > 0)
            ms.Write(buffer, 0, readBytes);

        return ms.ToArray();
    }
}
