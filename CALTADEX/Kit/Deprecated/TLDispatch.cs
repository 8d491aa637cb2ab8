using System;

namespace CALTADEX.Kit.Deprecated
{
    public static class TLDispatch
    {        
        /// <summary>
        /// Runs work on the thread pool.
        /// </summary>
        public static TLThread DefaultQueue { get; } = new TLThread();

        /// <summary>
        /// The main thread (assuming your app has one) - use this to dispatch on the main thread 
        /// </summary>
        public static TLThread MainQueue
        {
            get
            {
                // Must be assigned at start-up before any use.
                if (_main == null)
                    throw new ApplicationException("MainQueue not initialised");

                return _main;
            }
            set
            {
                _main = value;
            }
        }
        private static TLThread _main;

        /// <summary>
        /// A no-op action
        /// </summary>
        public static readonly Action noop = () => { };
    }


}
