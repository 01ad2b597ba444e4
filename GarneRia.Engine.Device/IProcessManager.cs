using System.Diagnostics;

namespace GarneRia.Engine.Device;

/// <summary>
/// An auxiliary interface for creating process objects
/// </summary>
public interface IProcessManager
{
    Process CreateProcess(string fileName, string arguments);
}
