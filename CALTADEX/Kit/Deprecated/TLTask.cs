using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;

namespace CALTADEX.Kit.Deprecated
{
    /// <summary>
    /// A simple retargettable task abstraction. Run code on an alternative thread by specifying a scheduler.
    /// </summary>
    public static class TLTask
    {
        /// <summary>
        /// Must be set before runui is called, usually from
        /// TaskScheduler.FromCurrentSynchronizationContext on the UI thread.
        /// </summary>
        public static TaskScheduler uiThread = null;
        public static readonly CancellationToken nullToken = new CancellationToken();

        /// <summary>
        /// Run code asynchronously, returning a result.
        /// </summary>
        public static Task<T> run<T>(Func<T> f, TaskScheduler s = null)
        {
            // Passing s explicitly avoids picking up TaskScheduler.Current, so a null scheduler
            // always means the thread pool.
            return Task<T>.Factory.StartNew(
                f,
                System.Threading.CancellationToken.None,
                TaskCreationOptions.None,
                s ?? TaskScheduler.Default);


        }

        /// <summary>
        /// Run code asynchronously.
        /// </summary>
        public static Task run(Action f, TaskScheduler s = null)
        {
            return Task.Factory.StartNew(
                f,
                System.Threading.CancellationToken.None,
                TaskCreationOptions.None,
                s ?? TaskScheduler.Default);
        }

        /// <summary>
        /// Run code on the UI thread aynchronously, returning a result.
        /// </summary>
        public static Task<T> runui<T>(Func<T> f)
        {
            // The exception type is ArgumentNullException, but the text passed is used as the
            // parameter name, not the message.
            if (uiThread == null)
                throw new ArgumentNullException("No UI thread set");

            return run(f, uiThread);
        }

        /// <summary>
        /// Run code on the UI thread aynchronously.
        /// </summary>
        public static Task runui(Action f)
            {
            if (uiThread == null)
                throw new ArgumentNullException("No UI thread set");

            return run(f, uiThread);
            }
    }


}
