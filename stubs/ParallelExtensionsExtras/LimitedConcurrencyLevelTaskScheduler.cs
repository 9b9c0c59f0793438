// Stand-in for ParallelExtensionsExtras' LimitedConcurrencyLevelTaskScheduler, written for this
// project: queued tasks run in FIFO order on thread-pool threads, at most N at a time.
using System.Collections.Generic;

namespace System.Threading.Tasks.Schedulers
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        // On a thread while a worker runs tasks on it: that worker's scheduler, else null.
        [ThreadStatic]
        private static LimitedConcurrencyLevelTaskScheduler _workerOf;

        private readonly int _maxDegreeOfParallelism;
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>(); // guarded by itself
        private int _runningWorkers; // guarded by _tasks

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel { get { return _maxDegreeOfParallelism; } }

        protected sealed override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers < _maxDegreeOfParallelism)
                {
                    _runningWorkers++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => Work(), null);
                }
            }
        }

        // A worker takes tasks from the front of the queue until it is empty, then ends.
        private void Work()
        {
            _workerOf = this;
            try
            {
                while (true)
                {
                    Task next;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            _runningWorkers--;
                            return;
                        }
                        next = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    TryExecuteTask(next);
                }
            }
            finally
            {
                _workerOf = null;
            }
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only a thread that is already one of ours may run a task inline, so the limit holds.
            if (_workerOf != this) return false;
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks) return _tasks.Remove(task);
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            bool taken = false;
            try
            {
                Monitor.TryEnter(_tasks, ref taken);
                if (!taken) throw new NotSupportedException();
                return new List<Task>(_tasks);
            }
            finally
            {
                if (taken) Monitor.Exit(_tasks);
            }
        }
    }
}
