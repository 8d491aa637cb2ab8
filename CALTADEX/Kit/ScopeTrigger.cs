using System;

namespace CALTADEX.Kit
{


    /// <summary>
    /// Use within a using statement to trigger an action when your code exits the scope.
    /// ie. using (new ScopeTrigger(()=> trigger_something())){ .. your code ... }
    /// </summary>
    public sealed class ScopeTrigger
                : IDisposable
    {
        private Action _action;

        /// <summary>
        /// Creates a scope trigger which runs the specified action when the containing scope is exited.
        /// </summary>
        public ScopeTrigger(
            Action exitAction)
        {
            this._action = exitAction;
        }

        public void Dispose()
        {
            fire();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// If Dispose was never called the action still runs, on the finaliser thread at an unknown
        /// time.
        /// </summary>
        ~ScopeTrigger()
        {
            fire();
        }

        /// <summary>
        /// Manually triggers the action rather than waiting for dispose()
        /// </summary>
        public void manualTrigger()
        {
            fire();
        }

        private void fire()
        {
            // The action is cleared after it runs, so later calls do nothing; if it throws, it
            // stays set and may run again.
            if (_action != null)
            {
                _action();
                _action = null;
            }
        }
    }
}
