using System;
using System.Threading;
using Xunit;

namespace Microsoft.Extensions.Primitives.Tests;

public class CompositeChangeTokenTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void CancellingEitherTokenRunsCallbackOnceAndStaysChanged(int first)
    {
        CancellationTokenSource[] sources = [new(), new()];
        var token = new CompositeChangeToken([new CancellationChangeToken(sources[0].Token), new CancellationChangeToken(sources[1].Token)]);
        int calls = 0;
        token.RegisterChangeCallback(_ => calls++, null);

        Assert.True(token.ActiveChangeCallbacks);
        Assert.False(token.HasChanged);
        sources[first].Cancel();
        Assert.True(token.HasChanged);
        sources[1 - first].Cancel();

        Assert.Equal(1, calls);
        Assert.True(token.HasChanged);
    }

    [Fact]
    public void InvalidArgumentsThrow()
    {
        Assert.Throws<ArgumentNullException>(() => new CompositeChangeToken(null!));
        Assert.Throws<ArgumentException>(() => new CompositeChangeToken([null!]));
        Assert.Throws<ArgumentNullException>(() => new CompositeChangeToken([]).RegisterChangeCallback(null!, null));
    }

    [Fact]
    public void EmptyListNeverReportsAChange()
    {
        var token = new CompositeChangeToken([]);
        int calls = 0;
        token.RegisterChangeCallback(_ => calls++, null);

        Assert.False(token.ActiveChangeCallbacks);
        Assert.False(token.HasChanged);
        Assert.Equal(0, calls);
    }
}
