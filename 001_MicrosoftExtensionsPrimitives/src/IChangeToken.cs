using System;

namespace Microsoft.Extensions.Primitives;

/// <summary>
/// A token that tells its consumers that something they watch has changed.
/// </summary>
public interface IChangeToken
{
    /// <summary>
    /// Gets a value that indicates if a change has occurred.
    /// </summary>
    bool HasChanged { get; }

    /// <summary>
    /// Gets a value that is true where the token runs its registered callbacks itself when it
    /// changes; where it is false, consumers have to read <see cref="HasChanged"/>.
    /// </summary>
    bool ActiveChangeCallbacks { get; }

    /// <summary>
    /// Registers a callback to run with <paramref name="state"/> once the token has changed.
    /// </summary>
    /// <param name="callback">The callback to run.</param>
    /// <param name="state">The value handed to <paramref name="callback"/>.</param>
    /// <returns>An <see cref="IDisposable"/> that unregisters the callback when disposed.</returns>
    IDisposable RegisterChangeCallback(Action<object?> callback, object? state);
}
