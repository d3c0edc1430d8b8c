/*
 * Tests CPQueueManager, which hands queued items to a consumer highest priority first. Each test
 * builds a queue whose consumer records the QueuedObject of every PQueueObject it gets into a
 * list. The tests check delivery order, the tags that EnqueueMessage returns, pump start, suspend
 * and resume, manual dequeue, and the packet forms of EnqueueMessage. Delivery and polling may run
 * on different threads, so the consumer adds and Received counts under the same lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class CPQueueManagerTests
    {
        List<object> received = new List<object>();

        void Consume(object msg)
        {
            lock (received) received.Add(((PQueueObject)msg).QueuedObject);
        }

        int Received()
        {
            lock (received) return received.Count;
        }

        [Fact]
        public void HigherPriorityIsDeliveredFirstAndEqualOnesInArrivalOrder()
        {
            CPQueueManager queue = new CPQueueManager(Consume);
            // EnqueueMessage returns a running tag: 0 for the first item and one more for each
            // item after it, whatever its priority.
            Assert.Equal(0u, queue.EnqueueMessage("low", 1));
            Assert.Equal(1u, queue.EnqueueMessage("high", 5));
            Assert.Equal(2u, queue.EnqueueMessage("mid", 3));
            Assert.Equal(3u, queue.EnqueueMessage("high2", 5));
            Assert.Equal(4u, queue.EnqueueMessage("high3", 5));

            // All five items sit in the queue before the pump starts, so the consumer sees the
            // queue's order. Priority 5 comes first, with tags 1, 3 and 4 in arrival order, then
            // 3, then 1.
            Assert.True(queue.PumpMessages(true));
            Assert.True(Wait.Until(() => Received() == 5));
            Assert.Equal(new object[] { "high", "high2", "high3", "mid", "low" }, received);
            // The peak is 5 because all five items were held together before pumping began.
            Assert.Equal(5, queue.QueuePeak);

            // The comparer is consistent: an item equals itself, and order flips with the sides.
            PQueueObject older = new PQueueObject { iPriority = 5, nCount = 0 };
            PQueueObject newer = new PQueueObject { iPriority = 5, nCount = 1 };
            IComparer comparer = new PriorityComparer();
            Assert.Equal(0, comparer.Compare(older, older));
            Assert.Equal(-comparer.Compare(older, newer), comparer.Compare(newer, older));
            // StopQueue must come before IsQueueStopped can report true.
            queue.StopQueue();
            Assert.True(queue.IsQueueStopped());
            queue.Dispose();
        }

        [Fact]
        public void StartingThePumpAgainLeavesOnePump()
        {
            CPQueueManager queue = new CPQueueManager(Consume);
            // htThreadCnt is static and keyed by queue name, so a name of its own keeps this count
            // apart from other queues.
            queue.mQueueName = "PumpedTwice";
            Assert.True(queue.PumpMessages(true));
            // The second PumpMessages call still returns true. The test then waits 300 ms more so
            // that a second pump thread would have time to raise the count above 1.
            Assert.True(queue.PumpMessages(true));
            Assert.True(Wait.Until(() => 1.Equals(CPQueueManager.htThreadCnt["PumpedTwice"])));
            Thread.Sleep(300);
            Assert.Equal(1, CPQueueManager.htThreadCnt["PumpedTwice"]);
            Assert.True(queue.TreadExist);
            queue.EnqueueMessage("once", 1);
            Assert.True(Wait.Until(() => Received() == 1));
            queue.Dispose();
        }

        [Fact]
        public void PeekAndManualDequeue()
        {
            CPQueueManager queue = new CPQueueManager(Consume);
            // An empty queue peeks as null.
            Assert.Null(queue.PeekMsg());
            queue.EnqueueMessage("a", 1);
            queue.EnqueueMessage("b", 2);

            PQueueObject next = (PQueueObject)queue.PeekMsg();
            Assert.Equal("b", next.QueuedObject);
            // PeekMsg shows the next item without taking it: b has the higher priority and got tag
            // 1, after a's 0, and the count stays 2.
            Assert.Equal(1u, next.Tag);
            Assert.Equal(2, queue.GetQueueCount());
            Assert.Equal("b", ((PQueueObject)queue.DequeueMsg()).QueuedObject);
            Assert.Equal("a", ((PQueueObject)queue.DequeueMsg()).QueuedObject);
            // DequeueMsg on an empty queue gives null.
            Assert.Null(queue.DequeueMsg());

            // Without a consumer only DequeueMsgSync takes the item.
            CPQueueManager noConsumer = new CPQueueManager(null);
            // PumpMessages refuses with false when no consumer was given.
            Assert.False(noConsumer.PumpMessages(true));
            noConsumer.EnqueueMessage("x", 0);
            Assert.Null(noConsumer.DequeueMsg());
            Assert.Equal("x", ((PQueueObject)noConsumer.DequeueMsgSync()).QueuedObject);
        }

        [Fact]
        public void PacketEnqueueFormsReportTheirResult()
        {
            CPQueueManager queue = new CPQueueManager(Consume);
            string err = null;
            // A null packet fails in both forms: EnqueueMessage sets "Failed 2" and
            // EnqueueMessageEx sets a text starting "Error: Exception: ". Both return false.
            Assert.False(queue.EnqueueMessage(null, ref err));
            Assert.Equal("Failed 2", err);
            Assert.False(queue.EnqueueMessageEx(null, ref err));
            Assert.StartsWith("Error: Exception: ", err);

            // The two forms report success differently: EnqueueMessage sets "Succeeded",
            // EnqueueMessageEx sets "Error: None".
            Assert.True(queue.EnqueueMessage(new PQueueObject { QueuedObject = "p1", iPriority = 1 }, ref err));
            Assert.Equal("Succeeded", err);
            queue.EnqueueMessage(new PQueueObject { QueuedObject = "p2", iPriority = 9 });
            Assert.True(queue.EnqueueMessageEx(new PQueueObject { QueuedObject = "p3", iPriority = 4 }, ref err));
            Assert.Equal("Error: None", err);

            // The packet's own tag is not kept: a fresh one is given.
            Assert.Equal(3, queue.GetQueueCount());
            // p2 has the highest priority, 9, so it is taken first. Its Tag 1 is the second tag
            // given out, after p1's.
            PQueueObject first = (PQueueObject)queue.DequeueMsgSync();
            Assert.Equal("p2", first.QueuedObject);
            Assert.Equal(1u, first.Tag);
        }

        [Fact]
        public void SuspendedPumpHoldsItemsUntilResumed()
        {
            CPQueueManager queue = new CPQueueManager(Consume);
            queue.PumpMessages(true);
            // Waits until the pump thread exists, so MessagePumping(false) suspends a running
            // pump.
            Assert.True(Wait.Until(() => queue.TreadExist));
            Assert.True(queue.MessagePumping(false));
            queue.EnqueueMessage("a", 1);
            queue.EnqueueMessage("b", 2);
            // After 300 ms with nothing received, the suspended pump is shown to be holding a and
            // b.
            Thread.Sleep(300);
            Assert.Equal(0, Received());

            // ResumeQueue(true) wakes the pump by itself, and the held items come out by priority:
            // b (2) before a (1).
            queue.ResumeQueue(true);
            Assert.True(Wait.Until(() => Received() == 2));
            Assert.Equal(new object[] { "b", "a" }, received);

            // ResumeQueue(false) leaves the pump held, so c stays queued until
            // MessagePumping(true) restarts delivery.
            queue.ResumeQueue(false);
            queue.EnqueueMessage("c", 1);
            Thread.Sleep(300);
            Assert.Equal(2, Received());
            Assert.True(queue.MessagePumping(true));
            Assert.True(Wait.Until(() => Received() == 3));
            // Once pumping again, a new item flows through without any further call.
            queue.EnqueueMessage("d", 0);
            Assert.True(Wait.Until(() => Received() == 4));
            Assert.Equal(new object[] { "b", "a", "c", "d" }, received);
            queue.Dispose();
        }
    }
}
