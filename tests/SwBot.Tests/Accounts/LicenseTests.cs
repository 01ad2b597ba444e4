/*
 * Tests InstanceLimit.AllowsFarm and LicenseEnforcer on licences built from a count of instances
 * and an end that many days from now, negative for one already past.
 */
using SwBot.Core.Licensing;
using SwBot.Model;

namespace SwBot.Tests.Accounts;

public class LicenseTests
{
    static CLicense License(int instances, int days) =>
        new() { CountOfAvailableInstance = instances, EndDateTime = DateTime.UtcNow.AddDays(days) };

    [Fact]
    public void A_farm_needs_a_licence_that_runs_and_allows_one()
    {
        // A null licence, an expired one and one allowing zero instances all refuse a farm.
        Assert.False(InstanceLimit.AllowsFarm(null));
        Assert.False(InstanceLimit.AllowsFarm(License(2, -1)));
        Assert.False(InstanceLimit.AllowsFarm(License(0, 30)));
        Assert.True(InstanceLimit.AllowsFarm(License(1, 30)));
        // A local end time is compared as local.
        Assert.False(InstanceLimit.AllowsFarm(new() { CountOfAvailableInstance = 1, EndDateTime = DateTime.Now.AddMinutes(-1) }));
    }

    [Theory]
    [InlineData(1, 30, 1)]   // one instance, two farms: the second stops
    [InlineData(2, -1, 2)]   // expired: all stop
    [InlineData(CLicense.Unlimited, 30, 0)]
    public void The_enforcer_stops_the_farms_beyond_the_licence(int instances, int days, int expected)
    {
        var stopped = new List<string>();
        int? raised = null;
        // The enforcer reads the licence and the stop actions of the running farms through the two
        // delegates; each of the two farms here records its name when stopped.
        var enforcer = new LicenseEnforcer(() => License(instances, days),
            () => [() => stopped.Add("first"), () => stopped.Add("second")]);
        enforcer.FarmsStopped += (_, count) => raised = count;

        Assert.Equal(expected, enforcer.Enforce());
        // Farms past the limit are stopped from the end of the list: with one instance, Skip(1)
        // leaves only "second"; when expired both stop in order; with Unlimited none.
        Assert.Equal(new[] { "first", "second" }.Skip(2 - expected), stopped);
        // FarmsStopped carries the count and is raised only when some farm was stopped.
        Assert.Equal(expected == 0 ? null : expected, raised);
    }
}
