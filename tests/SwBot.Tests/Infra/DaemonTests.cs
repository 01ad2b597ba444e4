using SwBot.Daemon;

namespace SwBot.Tests.Infra;

public class DaemonTests
{
    [Fact]
    public void Settings_are_saved_and_a_change_is_told()
    {
        var folder = Directory.CreateTempSubdirectory("swbot-daemon").FullName;
        var settings = DaemonSettings.Load(folder);
        var changes = 0;
        settings.Changed += (_, _) => changes++;

        settings.Update(null);
        settings.Update(false);
        settings.Update(true);

        Assert.Equal(1, changes);
        Assert.True(DaemonSettings.Load(folder).ListenOnNetwork);
        Directory.Delete(folder, true);
        // A save that fails throws and changes nothing.
        Assert.ThrowsAny<IOException>(() => settings.Update(false));
        Assert.True(settings.ListenOnNetwork);
        Assert.Equal(1, changes);
    }

    [Fact]
    public void The_token_matches_itself_only()
    {
        var token = DaemonToken.Generate();
        Assert.True(token.Value.Length >= 16);
        Assert.NotEqual(token.Value, DaemonToken.Generate().Value);
        Assert.True(token.IsValid(token.Value));
        Assert.False(token.IsValid(token.Value[..^1]));
        Assert.False(token.IsValid(null));
    }

    [Theory]
    [InlineData("false", true, true, false)]
    [InlineData("true", false, false, true)]
    [InlineData(null, true, false, false)]
    [InlineData(null, true, true, true)]
    public void The_browser_opens_when_asked_or_installed_with_a_display(string? setting, bool installed, bool display, bool expected) =>
        Assert.Equal(expected, BrowserOpener.ShouldOpen(setting, installed, display));
}
