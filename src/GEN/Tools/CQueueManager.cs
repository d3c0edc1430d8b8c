/*
 * Passes messages from producer threads to a consumer callback through a first-in first-out queue.
 * EnqueueMessage adds messages under a lock on MsgQueue and sets manualDequeueEvent. A background
 * pump started by PumpMessages(true) waits on that event, dequeues one message at a time and calls
 * the consumer; DequeueMsg and DequeueMsgSync let callers pull messages instead.
 * manualDequeueEvent is set when messages may be waiting and reset when a reader finds the queue
 * empty or suspended, while manualEnqueueEvent gates producers. A consumer must be registered
 * before PumpMessages or MessagePumping act, and the static htThreadCnt counts running pumps per
 * QueueName across instances.
 */
using System;
using System.Diagnostics;  // Debug class
using System.Threading;  // Thread class
using System.Collections; // Queue class
using System.Windows.Forms;
using System.Reflection.Emit;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class CQueueManager : IDisposable
    {
        #region Destructor
        /// <summary>
        /// Runs on finalization and calls Dispose, which stops the pump and clears queued messages.
        /// </summary>
        ~CQueueManager() { Dispose(); }
        #endregion

        #region Constructors

        /// <summary>
        /// Without a consumer, PumpMessages and MessagePumping return false until ConsumerCallback
        /// is set.
        /// </summary>
        public CQueueManager()
        {
            LogEvent = null;
            MsgConsumerCallback = null;
            MsgQueue = new Queue(INIT_MSG_QUEUE_SIZE,QUEUE_GROWTH_FACTOR);
        }
        /// <summary>
        /// Using += on the still-null event is the same as assigning the handler; a null handler
        /// leaves the queue with no consumer.
        /// </summary>
        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler)
        {
            LogEvent = null;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            MsgQueue = new Queue(INIT_MSG_QUEUE_SIZE, QUEUE_GROWTH_FACTOR);
        }
       
       
        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface)
        {
            LogEvent = LogEventInterface;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            MsgQueue = new Queue(INIT_MSG_QUEUE_SIZE, QUEUE_GROWTH_FACTOR);
        }
        /// <summary>
        /// PumpMessages only starts a thread when a consumer is set; a PumpingRateCheck of 0 or
        /// less keeps the 100 ms default.
        /// </summary>
        public CQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface, bool bStartPumping, int PumpingRateCheck)
        {
            LogEvent = LogEventInterface;
            if (MessageConsumerHandler != null)
                MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
            else
                MsgConsumerCallback = null;
            MsgQueue = new Queue(INIT_MSG_QUEUE_SIZE, QUEUE_GROWTH_FACTOR);
            
            PumpMessages(bStartPumping);
            if(PumpingRateCheck > 0)
                msPumpingRate = PumpingRateCheck;
        }
        #endregion

        #region Public Properties

        public int PumpingRate
        {
            get { return msPumpingRate; }
            // Values of 0 or less are ignored and the previous rate stays.
            set { if (value > 0) msPumpingRate = value; }
        }

        public bool TreadExist
        {
            get { return bThreadStarted; }
        }

        public string mQueueName
        {
            get { return QueueName; }
            // When the current name already has an entry in htThreadCnt, the new name gets that
            // count appended: current name "Audio" with count 2 and value "Audio" gives "Audio:
            // 2". Otherwise the value is stored as given.
            set {
                if (!string.IsNullOrEmpty(QueueName) && htThreadCnt.Contains(QueueName))
                {
                    int iTCnt = Convert.ToInt32(htThreadCnt[QueueName]);
                    QueueName = value + ": " + iTCnt.ToString();
                }
                else
                    QueueName = value;
            }
        }

        #endregion

        #region Locals
        /// <summary>
        /// Shared by all instances and locked on itself. For each QueueName it holds the number of
        /// pump threads started minus those ended; unnamed queues are not counted.
        /// </summary>
        public static System.Collections.Hashtable htThreadCnt = new System.Collections.Hashtable();

        /// <summary>
        /// True only while an EnqueueMessage call is between its start and the end of its enqueue.
        /// </summary>
        public bool bPendingMessageToEnqueue = false;
        /// <summary>
        /// Volatile because the pump thread reads it in its loop condition while other threads
        /// write it.
        /// </summary>
        public volatile bool bStopThread = false;
        bool bThreadStarted = false;
        bool bStopEnqueuing = false;
        /// <summary>
        /// While true, the pump leaves messages in the queue and blocks until ResumeQueue or
        /// MessagePumping(true) sets manualDequeueEvent.
        /// </summary>
        public bool bPumpMsgsToConsumerSuspend = false;

        #endregion

        #region Callback declaration

        public delegate void MsgConsumerCallbackHandler(Object MsgData); //this defines the format of every consumer callback method
        /// <summary>
        /// Handlers accumulate through ConsumerCallback, so every registered handler receives each
        /// message.
        /// </summary>
        private event MsgConsumerCallbackHandler MsgConsumerCallback; //this holds reference to the consumer callback instanced by the user

        #endregion

        #region Private functions

        /// <summary>
        /// The pump loop waits without timeout for manualDequeueEvent and takes at most one message
        /// under the queue lock. It then calls the consumer outside the lock, so a slow consumer
        /// does not hold up EnqueueMessage. When the queue is empty or suspended, it resets the
        /// event and blocks again.
        /// </summary>
        private void PumpMsgsToConsumer()  
        {
            try
            {
                lock (htThreadCnt)
                {
                    if (!string.IsNullOrEmpty(QueueName))
                    {
                        int iTCnt = 1;
                        if (htThreadCnt.Contains(QueueName))
                            iTCnt = Convert.ToInt32(htThreadCnt[QueueName]) + 1;
                        htThreadCnt[QueueName] = iTCnt;
                    }
                }
                    
                bThreadStarted = true;
                do  //wait until a message comes into the queue then pass it to the user handler
                {
                    if (manualDequeueEvent.WaitOne())
                    {
                        Object oMsg = null;
                        // A local copy of the delegate, so the consumer tested for null is the
                        // same one called below even if ConsumerCallback changes meanwhile.
                        MsgConsumerCallbackHandler Consumer = MsgConsumerCallback;
                        bool bMsgAvailable = false;
                        lock (MsgQueue)
                        {
                            if (MsgQueue.Count > 0 && !bPumpMsgsToConsumerSuspend)
                            {
                                // The peak is taken at dequeue time, so it records the longest
                                // queue seen by a reader, not by EnqueueMessage.
                                if (MsgQueue.Count > QueuePeak)
                                {
                                    QueuePeak = MsgQueue.Count;
                                    QueuePeakDateTime = DateTime.Now;
                                }
                                if (Consumer != null)
                                {
                                    // EnqueueMessage waits on manualEnqueueEvent while holding
                                    // this same lock, so it cannot observe this brief reset.
                                    manualEnqueueEvent.Reset();
                                    oMsg = MsgQueue.Dequeue();
                                    bMsgAvailable = true;
                                    manualEnqueueEvent.Set();
                                }
                            }
                            else
                                manualDequeueEvent.Reset();
                        }
                        // A null message is removed from the queue but never passed to the
                        // consumer.
                        if (!(Object.Equals(oMsg,null)) && bMsgAvailable)
                        {
                            // An exception from the consumer ends this thread through the catch
                            // below. The pump stays stopped until PumpMessages(true) is called
                            // again.
                            Consumer(oMsg);
							oMsg = null;  // free object
                        }
                    }
                    // Yields the rest of the time slice between iterations.
                    Thread.Sleep(0);
                    // A pump that a newer one has replaced ends here.
                } while (!bStopThread && PumpMsgsToConsumerThread == Thread.CurrentThread);
            }
            catch (Exception e)
            {
                //this should exit the consumer thread
                manualEnqueueEvent.Set();
                // Leaves producers unblocked and the dequeue event reset as the thread exits, then
                // logs the error if a logger is set.
                manualDequeueEvent.Reset();
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
            finally
            {
                // Runs on every exit, so TreadExist, unless a newer pump runs, and the per-name
                // count drop back; the count never goes below zero.
                if (PumpMsgsToConsumerThread == Thread.CurrentThread)
                    bThreadStarted = false;
                lock (htThreadCnt)
                {
                    if (!string.IsNullOrEmpty(QueueName))
                    {
                        if (htThreadCnt.Contains(QueueName))
                        {
                            int iTCnt = Convert.ToInt32(htThreadCnt[QueueName]) - 1;
                            htThreadCnt[QueueName] = Math.Max(iTCnt, 0);
                        }
                    }
                }

            }
        }


        /// <summary>
        /// The delay runs on the caller's thread, so PumpMessages(true, 500) blocks the caller for
        /// 500 ms before the pump starts.
        /// </summary>
        private void StartPumpingMsgsToConsumer(int DelayMs) //start the thread that sits in a loop and safely dequeues the messages 
        {
            try
            {
                Thread.Sleep(DelayMs);
                // Cleared before the new thread starts, so an earlier stop request does not end
                // the new pump at once.
                bStopThread = false;
                PumpMsgsToConsumerThread = new Thread(new ThreadStart(PumpMsgsToConsumer));
                // A background thread does not keep the process alive once the foreground threads
                // end.
                PumpMsgsToConsumerThread.IsBackground = true; //background thread
                PumpMsgsToConsumerThread.Start();
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
        }

        private void StartPumpingMsgsToConsumer() //start the thread that sits in a loop and safely dequeues the messages 
        {
            try
            {
                bStopThread = false;
                PumpMsgsToConsumerThread = new Thread(new ThreadStart(PumpMsgsToConsumer));
                PumpMsgsToConsumerThread.IsBackground = true; //background thread
                PumpMsgsToConsumerThread.Start();
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
           
        }

        /// <summary>
        /// Setting both events wakes a pump blocked on manualDequeueEvent and any producer waiting
        /// on manualEnqueueEvent. The woken pump may still deliver one queued message before its
        /// loop checks bStopThread.
        /// </summary>
        private void StopPumpingMsgsToConsumer() //terminate the dequeuing thread
        {
            try
            {
                bStopThread = true;
                manualDequeueEvent.Set();
                manualEnqueueEvent.Set();
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
        }
        
        /// <summary>
        /// Only sets the flag, and only once a pump thread has been created; EnqueueMessage keeps
        /// accepting messages.
        /// </summary>
        private void SuspendPumpingMsgsToConsumer()
        {
            try
            {
                if (PumpMsgsToConsumerThread != null)
                {
                    if (LogEvent != null)
                        LogEvent.LogMessage("QUEUE SUSPENDED");
                    bPumpMsgsToConsumerSuspend = true;						  
                }
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
        }

        private void ResumePumpingMsgsToConsumer()
        {
            try
            {
                if (PumpMsgsToConsumerThread != null)
                {
                    if (LogEvent != null)
                        LogEvent.LogMessage("QUEUE RESUMED");
                    // Clears the flag and sets the event, so what was queued while suspended is
                    // delivered.
                    bPumpMsgsToConsumerSuspend = false;
                    manualDequeueEvent.Set();
                }
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
            }
        }
        private static readonly Semaphore SemDispatchMsgs = new Semaphore(1, 1);
        #endregion
        
        #region Member variables
        /// <summary>
        /// The queue starts with room for 512 messages and grows by QUEUE_GROWTH_FACTOR when full,
        /// from 512 to 5120.
        /// </summary>
        const int INIT_MSG_QUEUE_SIZE = 512;
        const float QUEUE_GROWTH_FACTOR = 10f;
        LogMessages LogEvent = null;
        Thread PumpMsgsToConsumerThread = null;
        Queue MsgQueue = null;
        /// <summary>
        /// Default 100 ms; changed through PumpingRate or the four-argument constructor.
        /// </summary>
        int msPumpingRate = 100; //ms
        /// <summary>
        /// Rises on entry to EnqueueMessage and falls on each normal return.
        /// </summary>
        int RunTimeMessageCnt = 0;
        public DateTime QueuePeakDateTime = DateTime.Now;
        public int QueuePeak = 0;
        public string QueueName = string.Empty;
        /// <summary>
        /// Starts reset because the queue starts empty. Each enqueue sets it, and it is reset when
        /// a reader finds the queue empty or suspended.
        /// </summary>
        ManualResetEvent manualDequeueEvent = new ManualResetEvent(false);//w8 for dequeue thread
        /// <summary>
        /// Starts set so the first EnqueueMessage does not wait.
        /// </summary>
        ManualResetEvent manualEnqueueEvent = new ManualResetEvent(true);//w8 for dequeue thread
        #endregion

        #region Interface Member Functions

        /// <summary>
        /// EnqueueMessage does not read bStopEnqueuing; IsQueueStopped reports it and
        /// MessagePumping(true) clears it. The stop request is sent only when a consumer is set,
        /// and the caller then blocks for 500 ms.
        /// </summary>
        public void StopQueue()
        {
            bStopEnqueuing = true;
            PumpMessages(false);
            Thread.Sleep(500);
        }

        public bool IsQueueStopped()
        {
            return bStopEnqueuing;
        }

        /// <summary>
        /// A pull alternative to the pump that waits up to 10 s for manualDequeueEvent and returns
        /// the oldest message. It returns null on timeout, on an empty queue, or when no consumer
        /// is set, in which case the message stays queued. On an empty queue it resets the event,
        /// so a second call right after waits the full 10 s unless something is enqueued.
        /// </summary>
        public object DequeueMsg()
        {
            Object oMsg;
            try
            {
                if (!manualDequeueEvent.WaitOne(10000))
                {
                    if (LogEvent != null)
                        LogEvent.LogError("Failed to Dequeue message: timeout reached: " + QueueName);
                    return null;
                }

                oMsg = null;
                lock (MsgQueue)
                {
                    if (MsgQueue.Count > 0)
                    {
                        if (MsgQueue.Count > QueuePeak)
                        {
                            QueuePeak = MsgQueue.Count;
                            QueuePeakDateTime = DateTime.Now;
                        }
                        if (MsgConsumerCallback != null)
                        {
                            manualEnqueueEvent.Reset();
                            oMsg = MsgQueue.Dequeue();
                            manualEnqueueEvent.Set();
                        }
                    }
                    else
                        manualDequeueEvent.Reset();
                }
                return oMsg;
            }
            catch (Exception e)
            {
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
                if (LogEvent != null)
                    LogEvent.LogError(e);
                return null;
            }
        }


        /// <summary>
        /// Same as DequeueMsg except it dequeues whether or not a consumer is set. Both compete
        /// with the pump thread for messages if it is running.
        /// </summary>
        public object DequeueMsgSync()
        {
            Object oMsg;
            try
            {
                if (!manualDequeueEvent.WaitOne(10000))
                {
                    if (LogEvent != null)
                        LogEvent.LogError("Failed to Dequeue message: timeout reached: " + QueueName);
                    return null;
                }

                oMsg = null;
                lock (MsgQueue)
                {
                    if (MsgQueue.Count > 0)
                    {
                        if (MsgQueue.Count > QueuePeak)
                        {
                            QueuePeak = MsgQueue.Count;
                            QueuePeakDateTime = DateTime.Now;
                        }
                        {
                            manualEnqueueEvent.Reset();
                            oMsg = MsgQueue.Dequeue();
                            manualEnqueueEvent.Set();
                        }
                    }
                    else
                        manualDequeueEvent.Reset();
                }
                return oMsg;
            }
            catch (Exception e)
            {
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
                if (LogEvent != null)
                    LogEvent.LogError(e);
                return null;
            }
        }

        /// <summary>
        /// A non-null value is added to the handlers already registered, so setting it twice calls
        /// both; null removes all of them.
        /// </summary>
        public MsgConsumerCallbackHandler ConsumerCallback
        {
            get { return MsgConsumerCallback; }
            set
            {
                if (value != null)
                    MsgConsumerCallback += new MsgConsumerCallbackHandler(value);
                else
                    MsgConsumerCallback = null;
            }
        }

        public LogMessages LogEventObj
        {
            get { return LogEvent; }
            set
            {
                LogEvent = value;
            }
        }


        /// <summary>
        /// Stops the pump and drops queued messages; the finalizer calls this too.
        /// </summary>
        public void Dispose()
        {
            StopPumpingMsgsToConsumer();
            MsgQueue.Clear();
        }

        public int GetQueueCount()
        {
            return MsgQueue.Count;
        }

        /// <summary>
        /// Like MessagePumping, but it works with no pump thread or consumer, does not log, and
        /// leaves bStopEnqueuing as it is.
        /// </summary>
        public void ResumeQueue(bool bVal)
        {
            if (bVal)
            {
                bPumpMsgsToConsumerSuspend = false;
                manualDequeueEvent.Set();
            }
            else
            {
                bPumpMsgsToConsumerSuspend = true;
            }

        }

        /// <summary>
        /// Holds the queue lock while waiting up to 10 s on manualEnqueueEvent; on timeout the
        /// message is dropped and the timeout logged. Setting manualDequeueEvent wakes the pump or
        /// a waiting DequeueMsg.
        /// </summary>
        public void EnqueueMessage(Object Message)
        {
            try
            {
                RunTimeMessageCnt++;
                bPendingMessageToEnqueue = true;

                lock (MsgQueue)
                {
                    if (!manualEnqueueEvent.WaitOne(10000))
                    {
                        if (LogEvent != null)
                            LogEvent.LogError("Failed to Enqueue message: timeout reached:  " + QueueName);
                        bPendingMessageToEnqueue = false;
                        RunTimeMessageCnt--;
                        return;
                    }
                    MsgQueue.Enqueue(Message);
                    manualDequeueEvent.Set();
                }
                bPendingMessageToEnqueue = false;
                RunTimeMessageCnt--;
            }
            catch (Exception e)
            {
                if (LogEvent != null)
                    LogEvent.LogError(e);
                manualEnqueueEvent.Set();
                manualDequeueEvent.Reset();
            }
        }


        /// <summary>
        /// Returns false without starting or stopping anything when no consumer is set, and true
        /// once the start or stop has been requested.
        /// </summary>
        public bool PumpMessages(bool bStart,int DelayMs)
        {
            try
            {
                if (MsgConsumerCallback == null)
                    return false;
                if (bStart)
                {
                    // Each start creates another thread without checking TreadExist; an older
                    // pump ends once it wakes and finds it has been replaced.
                    StartPumpingMsgsToConsumer(DelayMs);
                }
                else
                    StopPumpingMsgsToConsumer();
                return true;
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Same as the overload above, with no start delay.
        /// </summary>
        public bool PumpMessages(bool bStart)
        {
            try
            {
                if (MsgConsumerCallback == null)
                    return false;
                if (bStart)
                {
                    StartPumpingMsgsToConsumer();
                }
                else
                    StopPumpingMsgsToConsumer();

                return true;
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Passing false suspends delivery; passing true resumes it and clears bStopEnqueuing. Both
        /// return false when no consumer is set.
        /// </summary>
        public bool MessagePumping(bool bResume)
        {
            try
            {
                if (MsgConsumerCallback == null)
                    return false;
                if (!bResume)//pause or continue
                {
                    SuspendPumpingMsgsToConsumer();
                }
                else
                {
                    bStopEnqueuing = false;
                    ResumePumpingMsgsToConsumer();
                }
                return true;
            }
            catch (Exception e)
            {
                if(LogEvent != null)
                    LogEvent.LogError(e);
                return false;
            }
        }
        #endregion
    }
}
