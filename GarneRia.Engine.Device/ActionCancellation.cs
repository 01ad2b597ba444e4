namespace GarneRia.Engine.Device;

public sealed class ActionCancellation
{
    // Small step keeps user cancel latency around 100 ms. Interruptible sleep that
    // stops at token cancellation.
    private const int WaitStepMs = 100;

    public CancellationToken Token { get; private set; }

    public void Bind(CancellationToken token)
    {
        Token = token;
    }

    public void ThrowIfCancelled()
    {
        Token.ThrowIfCancellationRequested();
    }

    public void Wait(int ms)
    {
        // Sleeps in whole 100 ms steps, so 250 ms waits 300 ms; zero or negative returns at once
        // without checking the token.
        for (var elapsed = 0; elapsed < ms; elapsed += WaitStepMs)
        {
            Token.ThrowIfCancellationRequested();
            Thread.Sleep(WaitStepMs);
        }
    }
}
