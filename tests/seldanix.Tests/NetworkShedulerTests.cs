/*
 * Tests that NetworkSheduler runs queued jobs one at a time in queue order and hands each job's
 * finished Task, faults included, to that job's callback. It is built on a plain
 * SynchronizationContext, whose Post runs callbacks on the thread pool, and each test gets a new
 * scheduler because xUnit creates a new class instance per test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class NetworkShedulerTests
    {
        private readonly NetworkSheduler sheduler = new NetworkSheduler(new SynchronizationContext());

        [Fact]
        public void JobsRunOneAtATimeInOrder()
        {
            var order = new List<int>();
            // running counts jobs in progress and most records the highest count seen, so most
            // equal to 1 proves no two jobs overlapped.
            int running = 0, most = 0;
            var done = new CountdownEvent(5);
            for (int i = 0; i < 5; i++)
            {
                // Copying the loop variable lets each job record its own index, not the value i
                // has when the job runs.
                int n = i;
                sheduler.EnqueueNetworkJob(() =>
                {
                    most = Math.Max(most, Interlocked.Increment(ref running));
                    // The sleep makes each job last long enough that any overlap would show in
                    // most and in the order.
                    Thread.Sleep(20);
                    lock (order) order.Add(n);
                    Interlocked.Decrement(ref running);
                }, (Task t) => done.Signal());
            }

            // The countdown reaches zero after all five callbacks have signalled; five seconds is
            // the limit.
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(1, most);
        }

        [Fact]
        public void AJobsExceptionReachesItsCallback()
        {
            Task<int> seen = null;
            var done = new ManualResetEventSlim();
            sheduler.EnqueueNetworkJob<int>(() => { throw new InvalidOperationException("服务器错误"); },
                t => { seen = t; done.Set(); });

            Assert.True(done.Wait(5000));
            // The fault arrives wrapped in the Task's AggregateException, with the thrown
            // exception as its first inner exception.
            Assert.Equal("服务器错误", seen.Exception.InnerExceptions[0].Message);
        }
    }
}
