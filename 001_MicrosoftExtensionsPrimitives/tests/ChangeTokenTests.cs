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

        source.Cancel();
        source.Cancel();
        Assert.Equal(["state", "state"], seen);

        registration.Dispose();
        source.Cancel();
        Assert.Equal(2, seen.Count);
    }
}
