/*
 * Tests CQueueManager, the first-in first-out queue. The consumer appends each item to a list read
 * under the same lock by Received. The tests check pump delivery order, the static thread count
 * kept per queue name, suspend and resume, and manual dequeue with and without a consumer.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class CQueueManagerTests
    {
        List<object> received = new List<object>();

        void Consume(object msg)
        {
            lock (received) received.Add(msg);
        }

        int Received()
        {
            lock (received) return received.Count;
        }

        [Fact]
        public void PumpDeliversInOrderAndCountsItsThread()
        {
            CQueueManager queue = new CQueueManager(Consume);
            queue.mQueueName = "FifoQueue";
            Assert.True(queue.PumpMessages(true));
            for (int i = 1; i <= 5; i++) queue.EnqueueMessage(i);

            Assert.True(Wait.Until(() => Received() == 5));
            Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, received);
            Assert.Equal(0, queue.GetQueueCount());
            // htThreadCnt counts pump threads per queue name: 1 while the pump runs, and 0 again
            // after StopQueue.
            Assert.Equal(1, CQueueManager.htThreadCnt["FifoQueue"]);

            queue.StopQueue();
            Assert.True(queue.IsQueueStopped());
            Assert.False(queue.TreadExist);
            Assert.Equal(0, CQueueManager.htThreadCnt["FifoQueue"]);

            // A name with a thread count gets that count appended.
            queue.mQueueName = "Renamed";
            Assert.Equal("Renamed: 0", queue.mQueueName);
            queue.Dispose();
        }

        [Fact]
        public void SuspendedQueueHoldsItemsUntilResumed()
        {
            CQueueManager queue = new CQueueManager(Consume);
            queue.PumpMessages(true);
            Assert.True(Wait.Until(() => queue.TreadExist));

            Assert.True(queue.MessagePumping(false));
            queue.EnqueueMessage("a");
            queue.EnqueueMessage("b");
            Thread.Sleep(300);
            Assert.Equal(0, Received());
            Assert.Equal(2, queue.GetQueueCount());

            // Resuming wakes the pump, which delivers what was held.
            queue.StopQueue();
            queue.PumpMessages(true);
            Assert.True(queue.MessagePumping(true));
            Assert.False(queue.IsQueueStopped());
            Assert.True(Wait.Until(() => Received() == 2));
            queue.EnqueueMessage("c");
            Assert.True(Wait.Until(() => Received() == 3));
            Assert.Equal(new object[] { "a", "b", "c" }, received);
            // The peak is 2, from a and b held together; c came after they had left.
            Assert.Equal(2, queue.QueuePeak);

            // ResumeQueue(true) wakes the pump by itself.
            queue.ResumeQueue(false);
            queue.EnqueueMessage("d");
            Thread.Sleep(300);
            Assert.Equal(3, Received());
            queue.ResumeQueue(true);
            Assert.True(Wait.Until(() => Received() == 4));
            queue.Dispose();
        }

        [Fact]
        public void ManualDequeueDependsOnTheConsumer()
        {
            CQueueManager noConsumer = new CQueueManager();
            // Without a consumer, both PumpMessages and MessagePumping return false.
            Assert.False(noConsumer.PumpMessages(true));
            Assert.False(noConsumer.MessagePumping(false));
            noConsumer.EnqueueMessage("x");
            // Without a consumer, DequeueMsg gives null and leaves the item in place.
            // DequeueMsgSync takes it, and gives null once the queue is empty.
            Assert.Null(noConsumer.DequeueMsg());
            Assert.Equal(1, noConsumer.GetQueueCount());
            Assert.Equal("x", noConsumer.DequeueMsgSync());
            Assert.Null(noConsumer.DequeueMsgSync());
            noConsumer.EnqueueMessage("dropped");
            // Dispose empties the queue, so the item enqueued just before it is gone.
            noConsumer.Dispose();
            Assert.Equal(0, noConsumer.GetQueueCount());

            // With a consumer, DequeueMsg returns items in arrival order straight to the caller
            // and never calls the consumer, so Received stays 0.
            CQueueManager withConsumer = new CQueueManager(Consume);
            withConsumer.EnqueueMessage(1);
            withConsumer.EnqueueMessage(2);
            Assert.Equal(1, withConsumer.DequeueMsg());
            Assert.Equal(2, withConsumer.DequeueMsg());
            Assert.Equal(0, Received());
            Assert.Equal(2, withConsumer.QueuePeak);
        }
    }
}
