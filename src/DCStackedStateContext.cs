namespace DirectConnect
{
    using System;
    using Pritebex.DCWlan;

    /// <summary>
    /// The base class for managing the DC stacked state context.
    /// </summary>
    public class DCStackedStateContext : IDCStackedStateContext
    {
        #region Lifecyle

        /// <summary>
        /// Occurs when the state context is exiting.
        /// </summary>
        public virtual void OnExit()
        {
            // The nested context is exited before this one is cleared, so its timers and resources
            // are released as well.
            if (_lastStateContext != null)
            {
                _lastStateContext.OnExit();
                _lastStateContext = null;
            }
        }

        /// <summary>
        /// Resets asynchronously.
        /// </summary>
        /// <param name="callback">The action to run on completed.</param>
        public virtual void ResetAsync(Action callback)
        {
            if (_lastStateContext != null)
            {
                // With a nested context, the callback runs only after that context finishes its
                // own reset.
                _lastStateContext.ResetAsync(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });

                return;
            }

            if (callback != null)
            {
                callback();
            }
        }
        #endregion

        #region Stack

        /// <summary>
        /// Pushes a new state conext on the stack.
        /// </summary>
        /// <param name="context">The state context.</param>
        public void Push(IDCStateContext context)
        {
            // An earlier context is overwritten without OnExit being called on it.
            _lastStateContext = context;
        }

        /// <summary>
        /// Pops the last state context.
        /// </summary>
        /// <returns>The last state context.</returns>
        public IDCStateContext Pop()
        {
            var ctx = this._lastStateContext;
            this._lastStateContext = null;
            return ctx;
        }

        /// <summary>
        /// Returns the last state context.
        /// </summary>
        /// <returns>The last state context.</returns>
        public IDCStateContext Peek()
        {
            return this._lastStateContext;
        }

        #endregion

        #region Private Members
        private IDCStateContext _lastStateContext;
        #endregion
    }
}
