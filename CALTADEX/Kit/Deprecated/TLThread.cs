using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALTADEX.Kit.Deprecated
{
    /// <summary>
    /// A simple thread abstraction
    /// </summary>
    public sealed class TLThread
    {
        private TaskScheduler _scheduler;

        /// <summary>
        /// Constructs a thread using the default TaskScheduler
        /// </summary>
        public TLThread()
        {
            _scheduler = TaskScheduler.Default;
        }

        /// <summary>
        /// Constructs a thread using the specified TaskScheduler
        /// </summary>
        public TLThread(TaskScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        /// <summary>
        /// Dispatches an action to the thread - ie. runs the code in the thread
        /// </summary>
        public Task DispatchAsync(Action action)
        {
            // Tasks run on the scheduler given in the constructor; a null scheduler makes StartNew
            // throw here.
            return Task.Factory.StartNew(
                action,
                System.Threading.CancellationToken.None,
                TaskCreationOptions.None,
                _scheduler);
        }

        /// <summary>
        /// Dispatches an action to the thread - ie. runs the code in the thread, returning a result
        /// </summary>
        public Task<T> DispatchAsync<T>(Func<T> action)
        {
            return Task.Factory.StartNew<T>(
                action,
                System.Threading.CancellationToken.None,
                TaskCreationOptions.None,
                _scheduler);
        }

        /// <summary>
        /// The continuation runs on this thread's scheduler once every task has finished, including
        /// faulted or cancelled ones.
        /// </summary>
        public Task ContinueWhenAll(Task[] tasks, Action<Task[]> action)
        {
            return Task.Factory.ContinueWhenAll(
                tasks,
                action,
                System.Threading.CancellationToken.None,
                TaskContinuationOptions.None,
                _scheduler);
        }

        public Task ContinueWhenAll<T>(Task<T>[] tasks, Action<Task<T>[]> action)
        {
            return Task.Factory.ContinueWhenAll(
                tasks,
                action,
                System.Threading.CancellationToken.None,
                TaskContinuationOptions.None,
                _scheduler);
        }

        /// <summary>
        /// Dispatches an action to the thread - ie. runs the code in the thread, after a delay in ms
        /// </summary>
        public Task DispatchAfter(int milliseconds, TaskScheduler waitThread, Action action) => 
            Task.Factory.StartNew(
                () => { Thread.Sleep(milliseconds); }, 
                System.Threading.CancellationToken.None,
                TaskCreationOptions.None,
                waitThread)
            .continue_on(_scheduler, 
            (t) => action());
        
        /// <summary>
        /// Gets the TaskScheduler that this thread is using
        /// </summary>
        public TaskScheduler TaskScheduler { get { return _scheduler; } }

        /// <summary>
        /// Gets TLThread representing the current thread.
        /// </summary>
        public static TLThread Current { get { return new TLThread(TaskScheduler.FromCurrentSynchronizationContext()); } }
    }


}
