/*
 * Asks adb to connect to every known Nox profile on the local loopback port stored in that
 * profile. Each connect is wrapped on its own, so a missing instance is logged and the loop moves
 * on. A failure in NoxProfile.Init or enumeration is logged and swallowed.
 */
using System.Runtime.Versioning;
using GarneRia.Common;

namespace GarneRia.Engine.Device;

[SupportedOSPlatform("windows")]
public sealed class NoxDiscovery : IEmulatorDiscovery
{
    public string Name => "Nox";
    
    public void Connect(IAdbController adb)
    {
        try
        {
            Log.Info("Connect to all Nox");
            NoxProfile.Init();
            foreach (var profile in NoxProfile.Profiles)
            {
                try
                {
                    Log.Info($"connect 127.0.0.1:{profile.Port}");
                    adb.RunCommand($"connect 127.0.0.1:{profile.Port}");
                }
                catch
                {
                    Log.Info($"Device 127.0.0.1:{profile.Port} not found!");
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while connect old version nox.");
        }
    }
}
