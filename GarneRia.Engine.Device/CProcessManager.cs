/*
 * Builds a windowless Process for a file and its arguments, with output and error redirected,
 * without starting it. The caller starts it and reads both streams.
 */
using System.Diagnostics;

namespace GarneRia.Engine.Device;

public class CProcessManager : IProcessManager
{
    public Process CreateProcess(string fileName, string arguments)
    {
        return CreateProcess(new ProcessStartInfo(fileName, arguments));
    }

    private Process CreateProcess(ProcessStartInfo processStartInfo)
    {
        processStartInfo.CreateNoWindow = true;
        // Redirecting the streams requires shell execution to be off.
        processStartInfo.UseShellExecute = false;
        processStartInfo.RedirectStandardOutput = true;
        processStartInfo.RedirectStandardError = true;
        var process = new Process
        {
            StartInfo = processStartInfo
        };
        return process;
    }
}
