using Microsoft.Extensions.Configuration;

namespace SwBot.Daemon;

internal static class TestDataFolder
{
    public static string Root(IConfiguration configuration)
    {
        // The configuration key wins over the environment variable. A blank result falls back to
        // SwBotTestData under the user profile.
        string? configured = configuration["Daemon:TestData"]
            ?? Environment.GetEnvironmentVariable("SWBOT_TESTDATA_DIR");

        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured;
        }

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SwBotTestData");
    }
}
