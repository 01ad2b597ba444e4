/*
 * Tests the daemon code that validates and writes test-case files. It covers currency request
 * validation and rows appended to the currency JSON file beside uniquely named screenshots. It
 * also covers the mapping of each console screen to a scenario folder and a core screen, and the
 * fallback of the test-data root to an environment variable.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using SwBot.Daemon;
using SwBot.Daemon.Contracts;

namespace SwBot.Tests.Vision;

public class TestCaseFilesTests
{
    /// <summary>
    /// Builds a currency request with screenshot id "id" and the given type and count pairs.
    /// </summary>
    private static AddCurrencyTestRequest Currency(params (string Type, int Count)[] drops) =>
        new("id", drops.Select(d => new CurrencyDropDto(d.Type, d.Count)).ToList());

    [Fact]
    public void CurrencyRequestsAreCheckedForKnownTypesRangesAndDuplicates()
    {
        // 999,999 is accepted as the top of the range and 0 as its bottom, while 1,000,000 is
        // rejected.
        Assert.Null(CurrencyTests.Validate(Currency(("Mana", 999_999), ("GloryPoint", 0))));
        Assert.Contains("not a currency", CurrencyTests.Validate(Currency(("Rune", 1))));
        Assert.Contains("from 0 to", CurrencyTests.Validate(Currency(("Mana", 1_000_000))));
        Assert.Equal("A currency is given twice.", CurrencyTests.Validate(Currency(("Mana", 1), ("Mana", 2))));
        // A null drop list is rejected with a message rather than an exception.
        Assert.NotNull(CurrencyTests.Validate(new AddCurrencyTestRequest("id", null!)));
    }

    [Fact]
    public void CurrencyRowsAreAddedInOrderBesideUniquelyNamedScreenshots()
    {
        string root = Directory.CreateTempSubdirectory("testdata").FullName;
        try
        {
            // 14:15:22 at UTC+2 is 12:15:22 UTC, which is the stamp used in the screenshot names.
            var now = new DateTimeOffset(2026, 8, 3, 14, 15, 22, TimeSpan.FromHours(2));
            CurrencyTests.Add(root, Currency(("Crystal", 3), ("Mana", 12000)), [1], ".png", now);
            // The same instant gives the same stamp, so the second screenshot gets the suffix
            // "_2"; Count is the number of rows now in the file.
            var second = CurrencyTests.Add(root, Currency(), [2], ".png", now);
            string file = Path.Combine(root, CurrencyTests.Scenario, CurrencyTests.FileName);

            Assert.Equal(("currency_20260803-121522_2.png", 2), (second.File, second.Count));
            // Mana is written before Crystal though the request gave Crystal first, so key order
            // comes from the writer, not the request.
            Assert.Equal("[\n  {\"File\": \"currency_20260803-121522.png\", \"Currency\": {\"Mana\": 12000, \"Crystal\": 3}},\n" +
                "  {\"File\": \"currency_20260803-121522_2.png\", \"Currency\": {}}\n]\n", File.ReadAllText(file));

            // Once the file holds an object instead of an array, adding fails, and the folder
            // still has only the JSON file and the two earlier screenshots.
            File.WriteAllText(file, "{}");
            Assert.ThrowsAny<InvalidOperationException>(() => CurrencyTests.Add(root, Currency(), [3], ".png", now));
            Assert.Equal(3, Directory.GetFiles(Path.GetDirectoryName(file)!).Length);
        }
        finally { Directory.Delete(root, true); }
    }

    [Fact]
    public void EveryScreenOfTheConsoleHasAFolderAndACoreScreen()
    {
        // The (folder, core screen) pairs of all energy screens give 4 distinct values and those
        // of the price screens 2.
        Assert.Equal(4, Enum.GetValues<EnergyScreen>().Select(s => (EnergyTests.Scenario(s), DeveloperMapper.ToCore(s))).Distinct().Count());
        Assert.Equal(2, Enum.GetValues<PriceScreen>().Select(s => (PriceTests.Scenario(s), DeveloperMapper.ToCore(s))).Distinct().Count());
    }

    [Fact]
    public void ABlankTestDataSettingFallsBackToTheEnvironment()
    {
        // The variable is process-wide, so its previous value is put back whatever the outcome.
        string? before = Environment.GetEnvironmentVariable("SWBOT_TESTDATA_DIR");
        try
        {
            Environment.SetEnvironmentVariable("SWBOT_TESTDATA_DIR", "/tmp/from-env");
            IConfiguration Setting(string value) => new ConfigurationBuilder().AddInMemoryCollection([new("Daemon:TestData", value)]).Build();

            // A setting of only whitespace counts as blank and falls back to the environment,
            // while a real path is used as given.
            Assert.Equal("/tmp/from-env", TestDataFolder.Root(Setting(" ")));
            Assert.Equal("/tmp/set", TestDataFolder.Root(Setting("/tmp/set")));
        }
        finally { Environment.SetEnvironmentVariable("SWBOT_TESTDATA_DIR", before); }
    }
}
