/*
 * Checks that a change token built on a cancellation token reports a change and runs its callback
 * with the given state once the source is cancelled, that a registration disposed before
 * cancellation never runs, and that one made after cancellation runs at once.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Microsoft.Extensions.Primitives.Tests;

public class CancellationChangeTokenTests
{
    [Fact]
    public void CancelRunsCallbackWithStateAndSetsHasChanged()
    {
        using var source = new CancellationTokenSource();
        var token = new CancellationChangeToken(source.Token);
        var seen = new List<object?>();
        token.RegisterChangeCallback(seen.Add, "state");

        Assert.False(token.HasChanged);
        source.Cancel();

        Assert.True(token.HasChanged);
        Assert.Equal(["state"], seen);
    }

    [Fact]
    public void DisposedRegistrationDoesNotRunAndLateRegistrationRunsAtOnce()
    {
        using var source = new CancellationTokenSource();
        var token = new CancellationChangeToken(source.Token);
        int early = 0;
        // The registration is disposed straight away, so the later Cancel must leave early at 0.
        token.RegisterChangeCallback(_ => early++, null).Dispose();
        source.Cancel();

        object? late = null;
        token.RegisterChangeCallback(s => late = s, "late");

        Assert.Equal(0, early);
        Assert.Equal("late", late);
    }
}
