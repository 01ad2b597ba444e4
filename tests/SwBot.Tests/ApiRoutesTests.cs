/*
 * Checks the daemon's API paths: log limits appear in the query only when passed, and a sample
 * name is percent-escaped inside its path segment.
 */
using SwBot.Daemon.Contracts;

namespace SwBot.Tests;

public class ApiRoutesTests
{
    [Fact]
    public void LogsLeavesOutTheLimitsThatAreNotSet()
    {
        Assert.Equal("/api/instances/a/logs?fromUsn=5", ApiRoutes.Logs("a", 5));
        Assert.Equal("/api/instances/a/logs?fromUsn=0&lastActions=2&maxSteps=3", ApiRoutes.Logs("a", 0, 2, 3));
    }

    [Fact]
    public void MatSampleNamesAreEscaped() =>
        Assert.Equal("/api/developer/mat-samples/a%20b/image", ApiRoutes.MatSampleImageOf("a b"));
}
