/*
 * Tests ChangeToken.OnChange, which takes a token producer, a consumer and a state: each change
 * should call the consumer with that state and fetch a fresh token, disposing the result stops
 * further calls, and a change raised inside the consumer must still be seen.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Microsoft.Extensions.Primitives.Tests;

public class ChangeTokenTests
{
    [Fact]
    public void OnChangeCallsConsumerOnEachFreshTokenUntilDisposed()
    {
        CancellationTokenSource source = new();
        var seen = new List<string?>();

        var registration = ChangeToken.OnChange(
            () => new CancellationChangeToken((source = new CancellationTokenSource()).Token),
            (string? state) => seen.Add(state),
            "state");

        // The producer replaced source after the first Cancel, so the second Cancel hits the fresh
        // token and counts again.
        source.Cancel();
        source.Cancel();
        Assert.Equal(["state", "state"], seen);

        registration.Dispose();
        source.Cancel();
        Assert.Equal(2, seen.Count);
    }

    [Fact]
    public void ChangeWhileConsumerRunsIsNotLost()
    {
        CancellationTokenSource source = new();
        int calls = 0;
        void Change()
        {
            var old = source;
            source = new CancellationTokenSource();
            old.Cancel();
        }

        using var registration = ChangeToken.OnChange(
            () => new CancellationChangeToken(source.Token),
            (int _) =>
            {
                // Only the first run changes the source again; the expected count of 2 shows that
                // change was picked up rather than lost.
                if (++calls == 1)
                {
                    Change();
                }
            },
            0);

        Change();

        Assert.Equal(2, calls);
    }
}
