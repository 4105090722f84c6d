using System;

namespace Microsoft.Extensions.Primitives;

/// <summary>
/// Propagates notifications that a change has occurred.
/// </summary>
public static class ChangeToken
{
    /// <summary>
    /// Calls <paramref name="changeTokenConsumer"/> with <paramref name="state"/> each time the token
    /// from <paramref name="changeTokenProducer"/> changes, then watches a fresh token from it.
    /// </summary>
    /// <param name="changeTokenProducer">Makes the token to watch, once now and again after each change.</param>
    /// <param name="changeTokenConsumer">Called on each change.</param>
    /// <param name="state">The value handed to <paramref name="changeTokenConsumer"/>.</param>
    /// <returns>An <see cref="IDisposable"/> that stops the notifications when disposed.</returns>
    public static IDisposable OnChange<TState>(Func<IChangeToken> changeTokenProducer, Action<TState?> changeTokenConsumer, TState? state)
    {
        return new ChangeTokenRegistration<TState>(changeTokenProducer, changeTokenConsumer, state);
    }

    private sealed class ChangeTokenRegistration<TState> : IDisposable
    {
        private readonly Func<IChangeToken> _changeTokenProducer;
        private readonly Action<TState?> _changeTokenConsumer;
        private readonly TState? _state;
        private IDisposable? _disposable;
        private bool _disposed;

        public ChangeTokenRegistration(Func<IChangeToken> changeTokenProducer, Action<TState?> changeTokenConsumer, TState? state)
        {
            _changeTokenProducer = changeTokenProducer;
            _changeTokenConsumer = changeTokenConsumer;
            _state = state;

            // The producer runs once during construction; if it throws, no registration object is
            // returned.
            IChangeToken token = changeTokenProducer();
            RegisterChangeTokenCallback(token);
        }

        private void RegisterChangeTokenCallback(IChangeToken token)
        {
            _disposable = token.RegisterChangeCallback(
                s => ((ChangeTokenRegistration<TState>)s!).OnChangeTokenFired(),
                state: this);
        }

        /// <summary>
        /// Each firing asks the producer for a fresh token, invokes the consumer, then registers on
        /// that token, so notification continues across single-use tokens and a change made while
        /// the consumer runs fires the fresh token.
        /// </summary>
        private void OnChangeTokenFired()
        {
            // Once disposed, the chain stops here and no new token is requested or registered.
            if (!_disposed)
            {
                IChangeToken token = _changeTokenProducer();
                _changeTokenConsumer(_state);
                RegisterChangeTokenCallback(token);
            }
        }

        public void Dispose()
        {
            // The flag is set before disposing the current registration so a callback already in
            // flight does not re-register.
            _disposed = true;
            _disposable?.Dispose();
        }
    }
}
