using Microsoft.Extensions.Configuration;

namespace SwBot.Daemon;

internal static class TestDataFolder
{
    /// <summary>Lets one record at a time be added to the test data.</summary>
    public static readonly Lock Gate = new();

    public static string Root(IConfiguration configuration)
    {
        // The configuration key wins over the environment variable unless it is blank. With both
        // blank, SwBotTestData under the user profile is the folder.
        string? configured = new[] { configuration["Daemon:TestData"], Environment.GetEnvironmentVariable("SWBOT_TESTDATA_DIR") }
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));

        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured;
        }

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SwBotTestData");
    }
}
