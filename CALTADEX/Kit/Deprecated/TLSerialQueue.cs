using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace CALTADEX.Kit.Deprecated
{
    /// <summary>
    /// A threaded queue of requests - ie. a queue that dispatches on a thread serially, until the queue is free again.
    /// </summary>
    public class TLSerialQueue
    {
        /// <summary>
        /// Actions run one at a time, in order, on the thread given to the constructor.
        /// </summary>
        private ConcurrentQueue<Action> _q;
        private Task _process;
        private TLThread _thread;

        public TLSerialQueue(TLThread thread)
        {
            _q = new ConcurrentQueue<Action>();
            _thread = thread;
        }

        public void enqueue(Action action)
        {
            _q.Enqueue(action);
            start();
        }

        private void start()
        {
            // A new run is only started when there is none or the last one has finished; statuses
            // after WaitingForChildrenToComplete are RanToCompletion, Canceled and Faulted. The
            // check and the start are made under the lock, so two callers never start two runs.
            lock (_q)
            if (_process == null ||
                _process.Status > (System.Threading.Tasks.TaskStatus.WaitingForChildrenToComplete))
                _process = _thread.DispatchAsync(() =>
                {
                    // Drains everything queued, including items added while the loop runs. An
                    // action that throws faults the run and ends the loop early. The run finds the
                    // queue empty and ends under the lock, so an action enqueued meanwhile starts a
                    // new run.
                    while (true)
                    {
                        Action action;
                        lock (_q)
                        {
                            if (!_q.TryDequeue(out action))
                            {
                                _process = null;
                                return;
                            }
                        }
                        action();
                    }
                });
        }
    }
}
