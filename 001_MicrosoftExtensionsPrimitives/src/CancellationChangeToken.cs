using System;
using System.Threading;

namespace Microsoft.Extensions.Primitives;

/// <summary>
/// IChangeToken implementation that actively propagates notifications to subscribers when a CancellationTokenSource is cancelled.
/// </summary>
public class CancellationChangeToken : IChangeToken
{
    private readonly CancellationToken _cancellationToken;

    /// <summary>
    /// Creates a new instance of <see cref="CancellationChangeToken"/>.
    /// </summary>
    /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
    public CancellationChangeToken(CancellationToken cancellationToken)
    {
        // A default or never-cancelable token means HasChanged stays false and callbacks never
        // run.
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool ActiveChangeCallbacks => true;

    /// <summary>
    /// Gets a value that indicates if a change has occurred.
    /// </summary>
    public bool HasChanged => _cancellationToken.IsCancellationRequested;

    /// <inheritdoc />
    public IDisposable RegisterChangeCallback(Action<object?> callback, object? state)
    {
        // The returned registration unhooks the callback when disposed; if the token is already
        // cancelled, the callback runs synchronously on this thread before Register returns.
        return _cancellationToken.Register(callback, state);
    }
}
