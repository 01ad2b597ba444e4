namespace GarneRia.Engine.Device;

/// <summary>
/// Raw terminal shell for ADB commands
/// </summary>
public interface IShell
{
    /// <summary>Runs raw terminal command </summary>
    string RunCommand(string command);

    /// <summary>Runs raw terminal command with logging enabled or not</summary>
    string RunCommand(string command, bool isLoggingEnabled);

    /// <summary>Inputs text</summary>
    void Input(string text);

    /// <summary>Inputs a keycode</summary>
    void Input(KeyCode key);
    
    /// <summary>Gets a current device property</summary>
    string GetProperty(string property);
}
