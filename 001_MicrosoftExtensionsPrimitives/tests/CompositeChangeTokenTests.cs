/*
 * Tests a composite token over a list of child tokens: it changes once any child changes and runs
 * each callback once, it rejects a null list, null entries and null callbacks, and an empty list
 * never changes. TestToken is a child that changes on demand and can run code in the middle of a
 * registration on it.
 */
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
        // The theory runs with first set to 0 and then 1, so whichever child is cancelled first,
        // the second cancellation must add no further call.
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
        // An empty list is accepted; only the null callback is expected to throw.
        Assert.Throws<ArgumentNullException>(() => new CompositeChangeToken([]).RegisterChangeCallback(null!, null));
    }

    [Fact]
    public void EmptyListNeverReportsAChange()
    {
        var token = new CompositeChangeToken([]);
        int calls = 0;
        token.RegisterChangeCallback(_ => calls++, null);

        // With no children the composite reports no active callbacks and no change, and the
        // registered callback never runs.
        Assert.False(token.ActiveChangeCallbacks);
        Assert.False(token.HasChanged);
        Assert.Equal(0, calls);
    }

    [Fact]
    public void PassiveTokenChangeNotifiesEveryCallback()
    {
        var child = new TestToken(active: false);
        var token = new CompositeChangeToken([child]);
        int calls = 0;
        token.RegisterChangeCallback(_ => calls++, null);
        token.RegisterChangeCallback(_ => calls++, null);

        // This child reports ActiveChangeCallbacks as false but still fires through its source;
        // both registrations on the composite must run.
        child.Change();

        Assert.Equal(2, calls);
    }

    [Fact]
    public void RegistrationDuringFirstRegistrationKeepsBothCallbacks()
    {
        var child = new TestToken(active: true);
        var token = new CompositeChangeToken([child]);
        int first = 0, second = 0;
        // The composite's first registration on the child runs OnRegister, which makes a second
        // composite registration before the first returns.
        child.OnRegister = () => token.RegisterChangeCallback(_ => second++, null);
        token.RegisterChangeCallback(_ => first++, null);

        child.Change();

        Assert.Equal((1, 1), (first, second));
    }

    /// <summary>
    /// A child token that changes on demand and can run one action inside its next registration,
    /// as a second thread would between the composite's steps.
    /// </summary>
    private sealed class TestToken(bool active) : IChangeToken
    {
        private readonly CancellationTokenSource _source = new();

        public Action? OnRegister { get; set; }

        public bool HasChanged { get; private set; }

        public bool ActiveChangeCallbacks => active;

        public IDisposable RegisterChangeCallback(Action<object?> callback, object? state)
        {
            // OnRegister is cleared before it runs, so the nested registration it makes does not
            // trigger it a second time.
            var onRegister = OnRegister;
            OnRegister = null;
            onRegister?.Invoke();
            return _source.Token.Register(callback, state);
        }

        public void Change()
        {
            HasChanged = true;
            _source.Cancel();
        }
    }
}
