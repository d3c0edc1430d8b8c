using System;
using System.Collections;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace EVVETIA.GEN.Tools
{
	/// <summary>
	/// Summary description for CPQueueManager.
	/// </summary>
	[Serializable]
	public class CPQueueManager:IDisposable
	{
		/// <summary>
		/// Consumers receive the dequeued PQueueObject packet, not the object that was passed to
		/// EnqueueMessage.
		/// </summary>
		public delegate void MsgConsumerCallbackHandler(Object MsgData);

		public bool bPendingMessageToEnqueue= false;
		/// <summary>
		/// The pump checks this only after each wait of up to PumpingRate ms, so a stop takes effect
		/// at the end of the current pass.
		/// </summary>
		public volatile bool bStopThread= false;
		private bool bThreadStarted= false;
		private bool bStopEnqueuing= false;
		/// <summary>
		/// Also serves as the monitor object for every enqueue and dequeue. Code that changes the
		/// list must hold that monitor.
		/// </summary>
		protected ArrayList InnerList= new ArrayList();
		/// <summary>
		/// The list is re-sorted with this comparer after each add, and dequeues take the last
		/// element, so the item it orders last is delivered first.
		/// </summary>
		protected IComparer Comparer= new PriorityComparer();

		/// <summary>
		/// It acquires the thread handle to break the thread running.
		/// 1 thread running.
		/// </summary>
		private static Thread PumpMsgsToConsumerThread= null; 
		/// <summary>
		/// This instance's pump; an older pump of the instance ends its loop once it is replaced.
		/// </summary>
		private Thread PumpThread= null;

		private static System.Threading.Semaphore SemDispatchMsgs= new System.Threading.Semaphore(1,1);
		/// <summary>
		/// Shared by all instances. It counts the pump threads running per queue name, raised when
		/// a pump starts and lowered, never below 0, when it ends.
		/// </summary>
		public static Hashtable htThreadCnt= new Hashtable();

		private MsgConsumerCallbackHandler consumerCallbackHandler;
		public bool bPumpMsgsToConsumerSuspend= false;
		/// <summary>
		/// Lock-free add and remove: each loop retries until no other thread has replaced the
		/// delegate between the read and the CompareExchange.
		/// </summary>
		private event MsgConsumerCallbackHandler MsgConsumerCallback
		{
			add
			{
				MsgConsumerCallbackHandler Old;
				do 
				{
					Old = consumerCallbackHandler;
					MsgConsumerCallbackHandler New = (MsgConsumerCallbackHandler)System.Delegate.Combine(Old, value);
					// CompareExchange returns the value it found. If that equals Old, New was
					// stored; otherwise another thread changed the field and the combine is
					// redone.
					if (Old == System.Threading.Interlocked.CompareExchange(ref consumerCallbackHandler,New,Old))
						break;
				}while(true);
			}
			remove
			{
				MsgConsumerCallbackHandler old;
				do 
				{
					old = consumerCallbackHandler;
					MsgConsumerCallbackHandler New = (MsgConsumerCallbackHandler)System.Delegate.Remove(old, value);
					if (old == System.Threading.Interlocked.CompareExchange(ref consumerCallbackHandler,New,old))
						break;
				}while(true);
			}
		}
		private LogMessages LogEvent= null;
		public DateTime QueuePeakDateTime= DateTime.Now;
		public int QueuePeak;
		public string QueueName= string.Empty;
		private ManualResetEvent manualDequeueEvent= new ManualResetEvent(false);
		private ManualResetEvent manualEnqueueEvent= new ManualResetEvent(true);
		private int msPumpingRate= 100; // rate at which messages are pumped to the consumer
		public int PumpingRate
		{
			get{return msPumpingRate;}
			// Zero and negative values are ignored and the previous rate is kept.
			set{if (value>0) msPumpingRate= value;}
		}
		private int RunTimeMessageCnt= 0;
		public bool TreadExist
		{
			get{return bThreadStarted;}
		}
		/// <summary>
		/// If a pump is counted under the current name, the new name gets ": n" appended, n being
		/// that count. E.g. renaming to "Tx" while the old name has count 2 yields "Tx: 2".
		/// </summary>
		public string mQueueName
		{
			get{return QueueName;}
			set
			{
				if (!String.IsNullOrEmpty(QueueName) && htThreadCnt.Contains(QueueName))
				{
					int iTCnt= Convert.ToInt32(htThreadCnt[QueueName]);
					QueueName= value+": "+iTCnt.ToString();
				}
				else
					QueueName= value;
			}
		}
	
		/// <summary>
		/// Invoked from the Dequeue Function only...Must run under thread synch.
		/// </summary>
		public Object DequeueArrayList()
		{
			// Caller must hold the monitor on InnerList; no lock is taken here. Returns null when
			// empty. Once the list is empty it resets nCount, so packet numbering restarts.
			Object oMsg=null;
			if (InnerList.Count>0)
			{
				oMsg= InnerList[InnerList.Count-1];
				InnerList.RemoveAt(InnerList.Count-1);
			}
			if (InnerList.Count==0)
			{
				this.nCount= 0;
			}
			return oMsg;
		}		
		private uint nCount= 0;
		private uint iTag= 0;	// Unique enqueue count for the queue object...
		public CPQueueManager()
		{
			LogEvent= new LogMessages("PQueue Manager");
			consumerCallbackHandler= null;
		}
		~CPQueueManager()
		{
			Dispose();
		}

		/// <summary>
		/// Returns the element the next dequeue would take, without removing it; null when empty.
		/// </summary>
		public Object PeekMsg()
		{
			// The same monitor as enqueue and dequeue, so the list is not read while it changes.
			System.Threading.Monitor.Enter(InnerList);
			Object oMsg=null;
			try
			{
				if (InnerList.Count>0)
				{
					oMsg= InnerList[InnerList.Count-1];
				}

				// reset counter
				if (InnerList.Count==0)
				{
					this.nCount= 0;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(InnerList);
			}
			return oMsg;
		}

		/// <summary>
		/// if the pumping to consumer is stopped...that is the case when the queue the consumer is suspended...
		///										or no mesage to send to consumer (returns asynchrounously
		/// the start function will re-run and pump msgs again...once the queue the consumer is not suspended...or filled with msgs.
		/// </summary>
		private void PumpMsgsToConsumer()
		{
			// Runs on the pump thread until bStopThread is set. An exception thrown by the
			// consumer also ends the loop and with it the thread.
			int iTCnt;
			try
			{
				lock (htThreadCnt)
				{
					if (!String.IsNullOrEmpty(QueueName))
					{
						iTCnt= 1;
						if (htThreadCnt.Contains(QueueName))
							iTCnt= Convert.ToInt32(htThreadCnt[QueueName])+1;
						htThreadCnt[QueueName]= iTCnt;
					}
				}
				bThreadStarted= true;
				do
				{
					// The PumpingRate timeout makes the loop recheck bStopThread even while no
					// message arrives.
					if (manualDequeueEvent.WaitOne(msPumpingRate))
					{
						// The message is handed to the consumer after the monitor is released, so
						// enqueuers are not held up while the consumer runs.
						Object Message= null;
						MsgConsumerCallbackHandler Consumer= consumerCallbackHandler;

						bool bMonitorEntered= false;
						try
						{
							System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

							// When suspended or empty the dequeue event is reset. The pump then
							// idles on PumpingRate timeouts until an enqueue, a resume or
							// ResumeQueue(true) sets it again.
							if ((InnerList.Count>0) && (!bPumpMsgsToConsumerSuspend))
							{
								// The peak is sampled only at dequeue, before removal, so its time
								// is when the size was seen, not when it was reached.
								if (InnerList.Count>QueuePeak)
								{
									QueuePeak= InnerList.Count;
									QueuePeakDateTime= DateTime.Now;	// keep track of the maximum queue capacity.
								}

								// With no consumer set, the message stays queued and nothing is
								// removed.
								if (Consumer!=null)
								{
									manualEnqueueEvent.Reset(); // just in case someone wants to push another message into the queue....

									Message= DequeueArrayList();
									manualEnqueueEvent.Set();				// set event shouldn't change...otherwise, the message will be overwritten..
								}
							}
							else
								manualDequeueEvent.Reset();	// this should occur after all the messages are pulled off the queue signalled by the call above...
						}
						finally
						{
							if (bMonitorEntered)
								System.Threading.Monitor.Exit(InnerList);
						}

						// Process it...
						if (!object.Equals(Message, null))
						{
							// Because the queue object doesn't know or care what the consumer is going to be doing with the message....
							Consumer(Message);
							Message=null;
						}
					}
				} while (!bStopThread && PumpThread==Thread.CurrentThread);
			}
			catch (Exception e)
			{
				// Unblock the master thread to kill everything
				manualEnqueueEvent.Set();
				// block this thread...after setting the thread control flag.
				manualDequeueEvent.Reset();
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
			finally
			{
				// Runs however the loop ended, so TreadExist turns false, unless a newer pump runs,
				// and the per-name count drops even after an error.
				if (PumpThread==Thread.CurrentThread)
					bThreadStarted= false;
				// dismantle the thread control data structure..modify header entry
				lock (htThreadCnt)
				{
					if (!String.IsNullOrEmpty(QueueName))
					{
						if (htThreadCnt.Contains(QueueName))
						{
							iTCnt= Convert.ToInt32(htThreadCnt[QueueName])-1;
							htThreadCnt[QueueName]= Math.Max(iTCnt,0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sleeps on the caller's thread for DelayMs before the pump starts, so the caller is
		/// blocked for that time.
		/// </summary>
		private void StartPumpingMsgsToConsumer(int DelayMs)
		{
			try
			{
				System.Threading.Thread.Sleep(DelayMs);
				// Cleared before the thread starts so that a stop issued earlier does not make the
				// new pump exit at once; an older pump ends because it is no longer PumpThread.
				bStopThread= false;
				// Start pumping messages to an object based upon a handle to the consumer....
				PumpMsgsToConsumerThread= PumpThread= new Thread(new ThreadStart(PumpMsgsToConsumer));
				PumpMsgsToConsumerThread.IsBackground= true;
				PumpMsgsToConsumerThread.Start();
			}
			catch(Exception e)
			{
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
		}

		private void StartPumpingMsgsToConsumer()
		{
			try
			{
				bStopThread= false;
				// Start pumping messages to an object based upon a handle to the consumer....
				PumpMsgsToConsumerThread= PumpThread= new Thread(new ThreadStart(PumpMsgsToConsumer));
				PumpMsgsToConsumerThread.IsBackground= true;
				PumpMsgsToConsumerThread.Start();
			}
			catch(Exception e)
			{
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
		}

		private void StopPumpingMsgsToConsumer()
		{
			try
			{
				bStopThread= true;
				// Both events are set so the pump wakes without waiting out its timeout and any
				// enqueuer blocked on the enqueue event continues. The pump may still deliver one
				// message in that last pass; other queued messages stay in InnerList.
				manualDequeueEvent.Set();
				manualEnqueueEvent.Set();
			}
			catch(Exception e)
			{
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
		}

		private void SuspendPumpingMsgsToConsumer()
		{
			try
			{
				// PumpMsgsToConsumerThread is static, so this tests for a thread started by any
				// instance. Until some pump has started, suspend does nothing.
				if (PumpMsgsToConsumerThread != null)
				{
					// Inform Thread Pumper to return
					if (LogEvent != null)
						LogEvent.LogMessage("QUEUE SUSPENDED");
					bPumpMsgsToConsumerSuspend= true;
				}
			}
			catch(Exception e)
			{
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
		}

		private void ResumePumpingMsgsToConsumer()
		{
			try
			{
				// The flag is cleared and the dequeue event set, so the pump delivers what was
				// queued while it was suspended.
				if (PumpMsgsToConsumerThread != null)
				{
					if (LogEvent != null)
						LogEvent.LogMessage("QUEUE RESUMED");
					bPumpMsgsToConsumerSuspend= false;
					manualDequeueEvent.Set();
				}
			}
			catch(Exception e)
			{
				if (LogEvent != null)
					LogEvent.LogError(e);
			}
		}

		public CPQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler)
		{
			// No log object is set here, so errors in this instance are not logged unless
			// LogEventObj is assigned later.
			LogEvent= null;
			if (MessageConsumerHandler != null)
				this.MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
			else
				consumerCallbackHandler= null;
		}

		public CPQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface)
		{
			// this queue manager will use the log event interface of the process...
			if (LogEventInterface!=null)
			{
				LogEvent= LogEventInterface;
			}
			else
			{
				// Send an event...
				LogEvent= new LogMessages("PQueue Manager");
			}						
		
			if (MessageConsumerHandler != null)
				this.MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
			else
				consumerCallbackHandler= null;
		}

		/// <summary>
		/// Creates the queue manager and optionally starts pumping messages to the consumer.
		/// </summary>
		/// <param name="MessageConsumerHandler"></param>
		/// <param name="LogEventInterface"></param>
		/// <param name="bStartPumping"></param>
		/// <param name="PumpingRateCheck">pumping rate in ms</param>
		public CPQueueManager(MsgConsumerCallbackHandler MessageConsumerHandler, ref LogMessages LogEventInterface, bool bStartPumping, int PumpingRateCheck)
		{
			// this queue manager will use the log event interface of the process...
			if (LogEventInterface!=null)
			{
				LogEvent= LogEventInterface;
			}
			else
			{
				// Send an event...
				LogEvent= new LogMessages("PQueue Manager");
			}						
		
			if (MessageConsumerHandler != null)
				this.MsgConsumerCallback += new MsgConsumerCallbackHandler(MessageConsumerHandler);
			else
				consumerCallbackHandler= null;

			// Does nothing and returns false when no consumer was given, so bStartPumping has no
			// effect then.
			PumpMessages(bStartPumping);
			if (PumpingRateCheck>0)
				msPumpingRate= PumpingRateCheck;
		}

		/// <summary>
		/// bStopEnqueuing is read only by IsQueueStopped and cleared only by MessagePumping(true);
		/// the enqueue methods do not consult it.
		/// </summary>
		public void StopQueue()
		{
			bStopEnqueuing= true; // quit accepting new messages...stop pumping the message to its destination once exausted
			PumpMessages(false);
			// Gives the pump, just woken by the set events, time to finish its last pass. A
			// consumer running longer than 500 ms can still be busy when this returns.
			System.Threading.Thread.Sleep(500);
		}
		public bool IsQueueStopped()
		{
			return bStopEnqueuing;
		}

		/// <summary>
		/// this function dequeues the messages and sends a message to its respective console...
		/// </summary>
		/// <returns></returns>
		public Object DequeueMsg()
		{
			// Returns null after 10 s without a dequeue signal, when the queue is empty, or when
			// no consumer callback is set; in the last case the message stays queued.
			try
			{
				// Wait for the event ...if a long period goes by, null is returned...
				if(!manualDequeueEvent.WaitOne(10000))
				{
					// post to log!!	 
					if (LogEvent!=null)
						LogEvent.LogError("Failed to Dequeue message: timeout reached: "+QueueName);
					return null;	
				}

				Object oMsg=null;

				bool bMonitorEntered= false;
				try
				{
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if (InnerList.Count>0)
					{
						// peak queue counter
						if (InnerList.Count>QueuePeak)
						{
							QueuePeak= InnerList.Count;
							QueuePeakDateTime= DateTime.Now;
						}
						if (consumerCallbackHandler!=null)
						{
							manualEnqueueEvent.Reset();
							oMsg= DequeueArrayList();
			
							manualEnqueueEvent.Set();
						}
					}
					else
						manualDequeueEvent.Reset();
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				return oMsg;
			}
			catch(Exception e)
			{	
				manualEnqueueEvent.Set();
				manualDequeueEvent.Reset();
				if (LogEvent!=null)
					LogEvent.LogError(e);
				return null;
			}
		}
		public Object DequeueMsgSync()
		{
			// Same as DequeueMsg, except that it removes a message whether or not a consumer
			// callback is set.
			try
			{
				// Wait for the event ...if a long period goes by, null is returned...
				if(!manualDequeueEvent.WaitOne(10000))
				{
					// post to log!!	 
					if (LogEvent!=null)
						LogEvent.LogError("Failed to Dequeue message: timeout reached: "+QueueName);

					return null;	
				}

				Object oMsg=null;

				bool bMonitorEntered= false;
				try
				{
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if (InnerList.Count>0)
					{
						// peak queue counter
						if (InnerList.Count>QueuePeak)
						{
							QueuePeak= InnerList.Count;
							QueuePeakDateTime= DateTime.Now;
						}
						manualEnqueueEvent.Reset();
						oMsg= DequeueArrayList();
		
						manualEnqueueEvent.Set();
					}
					else
						manualDequeueEvent.Reset();
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				return oMsg;
			}
			catch(Exception e)
			{	
				manualEnqueueEvent.Set();
				manualDequeueEvent.Reset();
				if (LogEvent!=null)
					LogEvent.LogError(e);
				return null;
			}
		}

		/// <summary>
		/// Read/Write Property Member for the ConsumerCallback
		/// </summary>
		public MsgConsumerCallbackHandler ConsumerCallback
		{
			get{return consumerCallbackHandler;}
			// A non-null value is added to the existing callbacks rather than replacing them, and
			// each message goes to all of them. Only null clears them.
			set
			{
				if (value != null)
					this.MsgConsumerCallback += new MsgConsumerCallbackHandler(value);
				else
					consumerCallbackHandler= null;
			}
		}
		public LogMessages LogEventObj
		{
			get{return LogEvent;}
			set
			{
				LogEvent= value;
			}
		}
	
		#region IDisposable Members

		/// <summary>
		/// Signals the pump to stop without waiting for it, then drops all queued messages. Also
		/// called from the finalizer.
		/// </summary>
		public void Dispose()
		{
			StopPumpingMsgsToConsumer();
			lock (InnerList) InnerList.Clear();
		}

		#endregion

		public int GetQueueCount()
		{
			return InnerList.Count;
		}

		/// <summary>
		/// true clears suspension and sets the dequeue event to wake an idle pump. false only sets
		/// the flag, and the pump resets the event on its next pass.
		/// </summary>
		public void ResumeQueue(bool bVal)
		{
			if (bVal)
			{
				bPumpMsgsToConsumerSuspend= false;
				manualDequeueEvent.Set();	// kick start it off if it is being blocked by the pump...
			}
			else
			{
				bPumpMsgsToConsumerSuspend= true;
			}
		}
		
		/// <summary>
		/// Returns the new packet's Tag, or uint.MaxValue when the 10 s wait fails or an exception
		/// is caught.
		/// </summary>
		public uint EnqueueMessage(Object Message, int iPriority)
		{
			uint ret= uint.MaxValue;
			try
			{
				// Another thread may reach the critical section and block the queue with 10secs wait...
				RunTimeMessageCnt++;

				bPendingMessageToEnqueue= true;

				bool bMonitorEntered= false;
				try
				{
					// The enqueue event is waited on while holding the monitor. Dequeuers reset
					// and set it only under this same monitor, so the wait normally returns at
					// once.
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if(!manualEnqueueEvent.WaitOne(10000))
					{
						// Wait 10 secs for someone to work with the data structures......after that return.
						// the request is lost.
						// post to log!!
						if (LogEvent!=null)
							LogEvent.LogError("Failed to Enqueue message: timeout reached:  "+QueueName);

						bPendingMessageToEnqueue= false;

						RunTimeMessageCnt--;
						return ret;
					}

					PQueueObject Packet= new PQueueObject();
					Packet.QueuedObject= Message;
					Packet.iPriority = iPriority;
					// nCount numbers packets since the queue was last emptied by a dequeue; Tag
					// numbers them since the instance was created. E.g. three enqueues, a drain,
					// then one more give nCount 0,1,2,0 and Tag 0,1,2,3.
					Packet.nCount= this.nCount++;
					Packet.QueueName= this.QueueName;	// debugging..
					Packet.Tag= this.iTag++;	// signifies the order of when the item was received...
					ret= Packet.Tag;
					Packet.dtTimeStamp= DateTime.Now;
					
					InnerList.Add(Packet);

					// The whole list is re-sorted on every add. ArrayList.Sort is not stable, so
					// items the comparer treats as equal may be reordered.
					InnerList.Sort(Comparer);

					manualDequeueEvent.Set(); // Tell the manual event we are done 
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				bPendingMessageToEnqueue= false;

				RunTimeMessageCnt--;
			}
			catch (Exception e)
			{
				if (LogEvent!=null)
					LogEvent.LogError(e);
				// Safeguard:
				// If an exception is thrown...should we unblock or block the queue pump...?
				manualEnqueueEvent.Set();
				// Enqueuers stay unblocked, but the pump stops pulling until a later successful
				// enqueue sets the dequeue event.
				manualDequeueEvent.Reset();
			}
			return ret;
		}
		/// <summary>
		/// Only QueuedObject and iPriority are taken from PQueueMsg; a new packet is queued with
		/// fresh nCount, Tag, QueueName and timestamp. The nested call re-enters the InnerList
		/// monitor, which Monitor allows on the same thread.
		/// </summary>
		public bool EnqueueMessage(PQueueObject PQueueMsg, ref string sErrMessage)
		{
			try
			{
				// Another thread may reach the critical section and block the queue with 10secs wait...
				RunTimeMessageCnt++;

				bPendingMessageToEnqueue= true;

				bool bMonitorEntered= false;
				try
				{
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if(!manualEnqueueEvent.WaitOne(10000))
					{
						// Wait 10 secs for someone to work with the data structures......after that return.
						// the request is lost.
						// post to log!!
						if (LogEvent!=null)
							LogEvent.LogError("Failed to Enqueue message: timeout reached:  "+QueueName);

						bPendingMessageToEnqueue= false;

						RunTimeMessageCnt--;
						sErrMessage= "Failed 1";
						return false;
					}

					// Same code...
					EnqueueMessage(PQueueMsg.QueuedObject, PQueueMsg.iPriority);
					manualDequeueEvent.Set(); // Tell the manual event we are done 
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				bPendingMessageToEnqueue= false;

				RunTimeMessageCnt--;
			}
			catch (Exception e)
			{
				if (LogEvent!=null)
					LogEvent.LogError(e);
				// Safeguard:
				// If an exception is thrown...should we unblock or block the queue pump...?
				manualEnqueueEvent.Set();
				manualDequeueEvent.Reset();
				sErrMessage= "Failed 2";
				return false;
			}
			sErrMessage= "Succeeded";
			return true;
		}
		/// <summary>
		/// This function enqueues a message with the priority held by the queue object.
		/// </summary>
		/// <param name="PQueueMsg"></param>
		public void EnqueueMessage(PQueueObject PQueueMsg)
		{
			try
			{
				// Another thread may reach the critical section and block the queue with 10secs wait...
				RunTimeMessageCnt++;

				bPendingMessageToEnqueue= true;

				bool bMonitorEntered= false;
				try
				{
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if(!manualEnqueueEvent.WaitOne(10000))
					{
						// Wait 10 secs for someone to work with the data structures......after that return.
						// the request is lost.
						// post to log!!
						if (LogEvent!=null)
							LogEvent.LogError("Failed to Enqueue message: timeout reached:  "+QueueName);

						bPendingMessageToEnqueue= false;

						RunTimeMessageCnt--;
						return;
					}
					// Same code...
					EnqueueMessage(PQueueMsg.QueuedObject, PQueueMsg.iPriority);
					manualDequeueEvent.Set(); // Tell the manual event we are done 
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				bPendingMessageToEnqueue= false;

				RunTimeMessageCnt--;
			}
			catch (Exception e)
			{
				if (LogEvent!=null)
					LogEvent.LogError(e);
				// Safeguard:
				// If an exception is thrown...should we unblock or block the queue pump...?
				manualEnqueueEvent.Set();
				manualDequeueEvent.Reset();
			}
		}

		/// <summary>
		/// This function returns a msg to the caller that an error has occurred if the message couldn't
		/// be enqueued...e.g. queue timed out
		/// </summary>
		/// <param name="PQueueMsg"></param>
		/// <param name="sError"></param>
		/// <returns></returns>
		public bool EnqueueMessageEx(PQueueObject PQueueMsg, ref string sError)
		{
			// sError carries the exception text on failure.
			try
			{
				// Another thread may reach the critical section and block the queue with 10secs wait...
				RunTimeMessageCnt++;

				bPendingMessageToEnqueue= true;

				bool bMonitorEntered= false;
				try
				{
					System.Threading.Monitor.Enter(InnerList, ref bMonitorEntered);

					if(!manualEnqueueEvent.WaitOne(10000))
					{
						// Wait 10 secs for someone to work with the data structures......after that return.
						// the request is lost.
						// post to log!!
						if (LogEvent!=null)
						{
							LogEvent.LogError("Failed to Enqueue message: timeout reached:  "+QueueName);
						}
						bPendingMessageToEnqueue= false;

						RunTimeMessageCnt--;
						sError= "Error: Timeout reached";
						return false;
					}

					// Same code...
					EnqueueMessage(PQueueMsg.QueuedObject, PQueueMsg.iPriority);
					manualDequeueEvent.Set(); // Tell the manual event we are done 
				}
				finally
				{
					if (bMonitorEntered)
						System.Threading.Monitor.Exit(InnerList);
				}
				bPendingMessageToEnqueue= false;

				RunTimeMessageCnt--;
				sError= "Error: None";
				return true;
			}
			catch (Exception e)
			{
				if (LogEvent!=null)
					LogEvent.LogError(e);
				// Safeguard:
				// If an exception is thrown...should we unblock or block the queue pump...?
				manualEnqueueEvent.Set();
				manualDequeueEvent.Reset();
				sError= "Error: Exception: "+e.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns false and does nothing without a consumer callback. Otherwise it starts a new
		/// pump thread or signals the pump to stop.
		/// </summary>
		public bool PumpMessages(bool bStart, int DelayMs)
		{
			if (consumerCallbackHandler==null)
				return false;

			if (bStart)
			{
				StartPumpingMsgsToConsumer(DelayMs);
			}
			else
				StopPumpingMsgsToConsumer();
			return true;
		}
		public bool PumpMessages(bool bStart)
		{
			if (consumerCallbackHandler==null)
				return false;

			if (bStart)
			{
				StartPumpingMsgsToConsumer();
			}
			else
				StopPumpingMsgsToConsumer();
			return true;
		}
		/// <summary>
		/// false suspends; true resumes and also clears the stopped state reported by
		/// IsQueueStopped.
		/// </summary>
		public bool MessagePumping(bool bResume)
		{
			if (consumerCallbackHandler==null)
				return false;

			if (!bResume)
			{
				SuspendPumpingMsgsToConsumer();
			}
			else
			{
				bStopEnqueuing= false;		// just incase we turned on the queue manager while it was stopped...reinitialize it
				ResumePumpingMsgsToConsumer();
			}
			return true;
		}
	}
	[Serializable]
	public class PQueueObject
	{
		public uint nCount;
		public object			QueuedObject;
		public int				iPriority;
		public uint				Tag;
		public string			QueueName;
		/// <summary>
		/// A packet passed to EnqueueMessage keeps this value, because a new packet is built and
		/// stamped in its place.
		/// </summary>
		public DateTime			dtTimeStamp= DateTime.MinValue;
		
		public PQueueObject()
		{
		}
	}
}
