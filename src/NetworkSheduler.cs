/*
 * Runs background jobs and reports their results back on a given synchronization context. The
 * EnqueueNetworkJob overloads queue work on a scheduler that runs one job at a time. When a
 * callback is given, they attach a continuation that hands the finished task to that callback on
 * CurrentContext. StartNetworkJob uses the same callback path but starts its task outside that
 * queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

namespace seldanix
{
    public class NetworkSheduler
    {
        /// <summary>
        /// A concurrency level of 1 makes queued jobs run one after another, never in parallel.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskScheduler _scheduler = new LimitedConcurrencyLevelTaskScheduler(1);

        public NetworkSheduler(SynchronizationContext _CurrentContext)
        {
            CurrentContext = _CurrentContext;
        }

        public SynchronizationContext CurrentContext { get; set; }

        public void EnqueueNetworkJob<T>(Func<T> func, Action<Task<T>> callback = null)
        {
            EnqueueNetworkJob(func, CancellationToken.None, callback);
        }

        public void EnqueueNetworkJob<T>(Func<T> func, CancellationToken cancellationToken, Action<Task<T>> callback = null)
        {
            if (func == null) throw new ArgumentNullException("func");

            var task = new Task<T>(func, cancellationToken);

            if (callback != null)
            {
                // The continuation runs whether the task completes, faults or is canceled, so the
                // callback receives the task itself and must check its status. Send blocks until
                // the callback has run on CurrentContext, which must be non-null whenever a
                // callback is given.
                task.ContinueWith(op =>
                {
                    CurrentContext.Send(state =>
                    {
                        callback(op);
                    }, null);
                });
            }

            task.Start(_scheduler);
        }

        public void EnqueueNetworkJob(System.Action action, System.Action<Task> callback = null)
        {
            EnqueueNetworkJob(action, CancellationToken.None, callback);
        }

        public void EnqueueNetworkJob(System.Action action, CancellationToken cancellationToken, System.Action<Task> callback = null)
        {
            if (action == null) throw new ArgumentNullException("action");

            var task = new Task(action, cancellationToken);

            if (callback != null)
            {
                task.ContinueWith(op =>
                {
                    CurrentContext.Send(state =>
                    {
                        callback(op);
                    }, null);
                });
            }

            task.Start(_scheduler);          
        }

        public void StartNetworkJob(System.Action action, System.Action<Task> callback = null)
        {
            if (action == null) throw new ArgumentNullException("action");

            var task = new Task(action);

            if (callback != null)
            {
                task.ContinueWith(op =>
                {
                    CurrentContext.Send(state =>
                    {
                        callback(op);
                    }, null);
                });
            }

            // Start without arguments uses the ambient task scheduler rather than _scheduler.
            task.Start(); 
        }

      
    }
}
