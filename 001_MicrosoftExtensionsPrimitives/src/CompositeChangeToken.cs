using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;

namespace Microsoft.Extensions.Primitives;

/// <summary>
/// IChangeToken implementation that contains a collection of <see cref="IChangeToken" /> instances.
/// Its HasChanged property returns true if any of the token instances has changed.
/// Once it enters the HasChanged state, it stops monitoring the underlying <see cref="IChangeToken" /> instances
/// for changes and thenceforth always return true.
/// Underlying <see cref="IChangeToken" /> instances should start out in a ready state.
/// </summary>
public class CompositeChangeToken : IChangeToken
{
    private bool _hasChanged;
    private ImmutableArray<IChangeToken> _changeTokens;
    private CancellationToken _cancellationToken;
    private readonly bool _activeChangeCallbacks;
    private CancellationTokenSource? _cancellationTokenSource;

    /// <summary>
    /// Creates a new instance of <see cref="CompositeChangeToken"/>.
    /// </summary>
    /// <param name="changeTokens">The <see cref="IChangeToken"/> instances gather.</param>
    /// <exception cref="ArgumentNullException"><paramref name="changeTokens" /> is <see langword="null"/>.</exception>
    public CompositeChangeToken(IReadOnlyList<IChangeToken> changeTokens)
    {
        ArgumentNullException.ThrowIfNull(changeTokens);

        ImmutableArray<IChangeToken>.Builder? builder = null;
        for (int i = 0; i < changeTokens.Count; i++)
        {
            if (changeTokens[i] is null)
            {
                throw new ArgumentException("The collection must not contain null tokens.", nameof(changeTokens));
            }

            // One token with active callbacks is enough to mark the composite as active.
            if (changeTokens[i].ActiveChangeCallbacks)
            {
                _activeChangeCallbacks = true;
            }

            // We know count so builder will be right size.
            builder ??= ImmutableArray.CreateBuilder<IChangeToken>(changeTokens.Count);
            builder.Add(changeTokens[i]);
        }

        // An empty input yields an empty array rather than a default one, so Length and indexing
        // stay valid.
        _changeTokens = builder is not null ? builder.DrainToImmutable() : [];
    }

    /// <summary>
    /// Gets the <see cref="IChangeToken"/> instances that this <see cref="CompositeChangeToken"/> was constructed with.
    /// </summary>
    public IReadOnlyList<IChangeToken> ChangeTokens => _changeTokens;

    /// <summary>
    /// Propagates changes from contained <see cref="IChangeToken"/> instances to consumer callbacks registered thru <see cref="RegisterChangeCallback(Action{System.Object}, System.Object)" />.
    /// </summary>
    public bool ActiveChangeCallbacks => _activeChangeCallbacks;

    /// <summary>
    /// Gets a value that indicates if a change has occurred.
    /// </summary>
    public bool HasChanged
    {
        get
        {
            // The result is latched: once any token reports a change, later reads return true
            // without polling again.
            if (!_hasChanged)
            {
                int length = _changeTokens.Length;
                for (int i = 0; i < length; i++)
                {
                    if (_changeTokens[i].HasChanged)
                    {
                        _hasChanged = true;
                        break;
                    }
                }
            }

            return _hasChanged;
        }
    }

    /// <inheritdoc />
    /// <exception cref="ArgumentNullException"><paramref name="callback" /> is <see langword="null"/></exception>
    public IDisposable RegisterChangeCallback(Action<object?> callback, object? state)
    {
        ArgumentNullException.ThrowIfNull(callback);

        // All consumer callbacks share one CancellationTokenSource, created lazily on the first
        // registration.
        var cancellationTokenSource = _cancellationTokenSource;
        if (cancellationTokenSource is null)
        {
            var local = new CancellationTokenSource();
            _cancellationToken = local.Token;
            // The registration stays local to this call, so a concurrent first registration cannot
            // overwrite it.
            var registration = local.Token.Register(callback, state);
            int length = _changeTokens.Length;
            for (int i = 0; i < length; i++)
            {
                if (_changeTokens[i].ActiveChangeCallbacks)
                {
                    // Tokens with active callbacks cancel the shared source directly when they
                    // fire.
                    _ = _changeTokens[i].RegisterChangeCallback(s => ((CancellationTokenSource)s!).Cancel(), local);
                }
                else
                {
                    // For passive tokens, the callback re-checks HasChanged so the shared source
                    // is cancelled only when a change is actually observed.
                    _ = _changeTokens[i].RegisterChangeCallback(_ =>
                    {
                        if (HasChanged)
                        {
                            local.Cancel();
                            registration.Dispose();
                        }
                    }, state: null);
                }
            }

            // Concurrent first registrations may each build a source; only the one published here
            // is kept.
            cancellationTokenSource = Interlocked.CompareExchange(ref _cancellationTokenSource, local, null);
            if (cancellationTokenSource is null)
            {
                // We won the race, return the new cancellation token registration as it hasn't been disposed yet.
                return registration;
            }

            // Losing the race releases this call's registration on the discarded source, and the
            // callback is then registered on the winning source below.
            registration.Dispose();
        }

        // A registration made after cancellation has occurred runs the callback immediately.
        return cancellationTokenSource.Token.Register(callback, state);
    }
}
