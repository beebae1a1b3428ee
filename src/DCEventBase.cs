/*
 * Base for state events. Initialize stores the context, and Enter casts the untyped argument to
 * the payload type and hands it to the subclass's OnEnter. The context is held only through a
 * WeakReference, so reading Context throws InvalidOperationException before Initialize or after
 * the context is collected.
 */
using System;


namespace DirectConnect
{
    public abstract class DCEventBase<TPayload> : IDCEvent
    {
        #region IDCEvent Members

        public void Initialize(IDCContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Context = context;
        }

        public void Enter(object eventArgs)
        {
            // An argument of the wrong type throws InvalidCastException here, before OnEnter runs.
            TPayload payload = (TPayload)eventArgs;
            this.OnEnter(payload);
        }

        #endregion
        public abstract void OnEnter(TPayload payload);

        protected IDCContext Context
        {
            get
            {
                if (_context != null && _context.IsAlive)
                {
                    return (IDCContext)_context.Target;
                }
                throw new InvalidOperationException("The DCContext has been collected by GC unexpected.");
            }
            private set { _context = new WeakReference(value); }
        }

        private WeakReference _context;
    }
}
