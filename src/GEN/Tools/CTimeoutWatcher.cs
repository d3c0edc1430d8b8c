/*
 * Keeps a process-wide list of timed watches, each tagged with a transaction number and a user
 * object, and calls the registered callback once a watch's end time has passed. All access goes
 * through static methods to a lazily created private singleton. InitWatch registers the callback
 * and the log and starts a background thread; AddWatch computes an end time and appends;
 * RemoveWatch drops the first matching entry; Dispose stops the thread and empties the list. The
 * thread scans the list, then sleeps for a period set by Granularity, so expiry is noticed up to
 * one period late. The syncRoot lock and two manual-reset events guard the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

namespace EVVETIA.GEN.Tools
{
    public class CTimeoutWatcher
    {
        /// <summary>
        /// Invoked on the watcher thread with the transaction number and user object of an expired
        /// watch.
        /// </summary>
        public delegate void MsgConsumerTimeoutCallbackHandler(uint RefTransNumber, object UserObject);

        /// <summary>
        /// Only InitWatch adds to or clears this; registering the same handler twice makes it run
        /// twice per expiry.
        /// </summary>
        private event MsgConsumerTimeoutCallbackHandler MsgConsumerTOCallback;   // call back function from Consumer
        public enum eGranularity { Seconds = 0, 
                                   Minutes, 
                                   Hours };

        // singleton implementation
        private static volatile CTimeoutWatcher instance = null;
        private static object syncRoot = new object();

        private CTimeoutWatcher()
        {
            TimeoutMsgsList = new ArrayList(512);
            ListName = "Timeout Watcher";
        }

        // destructor
        ~CTimeoutWatcher()
        {
            Dispose();
        }
        /// <summary>
        /// Double-checked creation under syncRoot; the volatile field makes the outer null check
        /// see a fully built object.
        /// </summary>
        private static CTimeoutWatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CTimeoutWatcher();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Sets both the unit used by AddWatch without a unit and the scan period: Hours 3,600,000
        /// ms, Minutes 60,000, Seconds 1,000. A sleep already running keeps its old length, so the
        /// new period applies from the next sleep.
        /// </summary>
        public static eGranularity Granularity
        {
            get
            {
                return Instance.eCurGranularity;
            }

            set
            {
                Instance.eCurGranularity = value;
                switch (Instance.eCurGranularity)
                {
                    case eGranularity.Hours:
                        Instance.CheckEvery = 1000 * 60 * 60;
                        break;
                    case eGranularity.Minutes:
                        Instance.CheckEvery = 1000 * 60;
                        break;
                    case eGranularity.Seconds:
                        Instance.CheckEvery = 1000 * 1;
                        break;
                }
            }
        }

        /// <summary>
        /// The add event is waited on, held reset while the entry is appended, then set again, and
        /// RunTimeMessageCnt counts calls inside the lock. Transaction numbers are not checked, so
        /// duplicates can coexist.
        /// </summary>
        public void AddListMessage(object Message)
        {
            try
            {
                lock (syncRoot)
                {
                    RunTimeMessageCnt++;
                    manualAddListEvent.WaitOne();
                    manualAddListEvent.Reset();
                    Instance.TimeoutMsgsList.Add(Message);
                    manualAddListEvent.Set();
                    RunTimeMessageCnt--;
                }
            }
            catch (Exception ex)
            {
                if (LogEvent != null) LogEvent.LogError("AddListMessage failed: ", ex);
            }
        }

        // initializes the watchdog functionality on singletone creator
        public static void InitWatch(MsgConsumerTimeoutCallbackHandler MessageConsumerTOHandler, ref LogMessages refLogEventHandler)
        {
            try
            {
                lock (syncRoot)
                {
                    // The log is stored as given; with a null one every failure here goes
                    // unlogged, since each LogEvent use is null-checked.
                    Instance.LogEvent = refLogEventHandler;

                    // assign the timeout callback event to my Invoke.
                    if (MessageConsumerTOHandler != null)
                    {
                        // Each call with a handler adds it to those already registered.
                        Instance.MsgConsumerTOCallback += new CTimeoutWatcher.MsgConsumerTimeoutCallbackHandler(MessageConsumerTOHandler);
                    }
                    else
                    {
                        // Passing null drops every subscriber; an expired watch then makes the
                        // callback invocation throw, which is logged, and the watcher goes on.
                        Instance.MsgConsumerTOCallback = null;
                    }
                    // Each call stops the watcher thread, if any, and starts a new one.
                    Instance.StartWatchingTimeouts();
                }
            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null) Instance.LogEvent.LogError("InitWatch failed: ", ex);
            }
        }

        // Dispose destroy a watchdog class
        public static void Dispose()
        {
            // Holding syncRoot keeps a scan from running while the thread is stopped and the list
            // is cleared.
            lock (syncRoot)
            {
                Instance.StopWatchingTimeouts();
                Instance.TimeoutMsgsList.Clear();
            }
        }

        // remove a watch from the list
        public static bool RemoveWatch(uint RefTransNumber)
        {
            bool bFound = false;

            try
            {
                TimeOutInfo tmpData;

                lock (syncRoot)
                {
                    // Waits until no add or scan holds the list, then keeps the watch event reset
                    // for the search.
                    Instance.manualAddListEvent.WaitOne();
                    Instance.manualWatchListEvent.WaitOne();
                    Instance.manualWatchListEvent.Reset();

                    int j = 0;
                    IEnumerator myEnumerator = Instance.TimeoutMsgsList.GetEnumerator();

                    // The loop breaks on the first match before j++, so j is its index. Example:
                    // for entries numbered 7 and 9, RemoveWatch(9) skips index 0, matches at 1 and
                    // removes index 1.
                    while ((Instance.TimeoutMsgsList.Count > j) && (!bFound) && (myEnumerator.MoveNext()))
                    {
                        tmpData = (TimeOutInfo)myEnumerator.Current;
                        if (tmpData.RefTransNumber == RefTransNumber)
                        {
                            bFound = true;
                            break;
                        }
                        j++;
                    }
                    if (bFound)
                    {
                        Instance.manualAddListEvent.Reset();
                        Instance.TimeoutMsgsList.RemoveAt(j);
                        Instance.manualAddListEvent.Set();
                    }
                    Instance.manualWatchListEvent.Set();
                }
                return bFound;
            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null) Instance.LogEvent.LogError("RemoveWatch failed: ", ex);
                // A failure returns false and sets the add event again.
                Instance.manualAddListEvent.Set();
                return false;
            }
        }

        // Define watchdog.
        public static void AddWatch(uint DurationUnit, uint RefTransNumber, object UserObject)
        {
            // Uses the unit from the current Granularity setting.
            AddWatch(DurationUnit, Instance.eCurGranularity, RefTransNumber, UserObject);
        }

        // Define watchdog.
        public static void AddWatch(uint DurationUnit, eGranularity durationGranularity, uint RefTransNumber, object UserObject)
        {
            try
            {
                TimeOutInfo MsgData = new TimeOutInfo();

                MsgData.Duration = DurationUnit;
                MsgData.RefTransNumber = RefTransNumber;
                // The end time is fixed here as now plus the duration; a granularity outside the
                // three cases leaves it at now, so the watch expires at the next scan. Example: 5
                // in Seconds under the default Minutes scan period fires between about 5 and 65
                // seconds after the call.
                MsgData.EndDateTime = DateTime.Now;
                switch (durationGranularity)
                {
                    case eGranularity.Hours:
                        MsgData.EndDateTime = MsgData.EndDateTime.AddHours(DurationUnit);
                        break;
                    case eGranularity.Minutes:
                        MsgData.EndDateTime = MsgData.EndDateTime.AddMinutes(DurationUnit);
                        break;
                    case eGranularity.Seconds:
                        MsgData.EndDateTime = MsgData.EndDateTime.AddSeconds(DurationUnit);
                        break;
                }
                MsgData.UserObj = UserObject;
                Instance.AddListMessage(MsgData);
            }
            catch (Exception ex)
            {
                if (Instance.LogEvent != null) Instance.LogEvent.LogError("AddWatch failed: ", ex);
            }
        }

        #region PRIVATE
        // private functionality...
        Thread TimeoutMsgsListThread = null;

        private LogMessages LogEvent = null;
        private ArrayList TimeoutMsgsList = null;                    // list of messages with timeouts
        public string ListName = string.Empty;
        /// <summary>
        /// Starts set; held reset while a scan or RemoveWatch works through the list.
        /// </summary>
        private ManualResetEvent manualWatchListEvent = new ManualResetEvent(true);
        /// <summary>
        /// Starts set; held reset while an entry is added, removed or scanned.
        /// </summary>
        private ManualResetEvent manualAddListEvent = new ManualResetEvent(true);
        /// <summary>
        /// Read by the watcher loop only after each sleep.
        /// </summary>
        private bool bStopThread = false;

        /// <summary>
        /// Static count of AddListMessage calls in progress.
        /// </summary>
        private static int RunTimeMessageCnt = 0;

        // granularity
        private eGranularity eCurGranularity = eGranularity.Minutes;

        // check timeouts every CheckEvery milliseconds
        private int CheckEvery = 1000 * 60;

        // finalizes the watchdog functionality
        private void StopWatchingTimeouts()
        {
            try
            {
                // Both events are set so waits inside a scan or RemoveWatch do not block the stop,
                // and Abort ends the thread even mid-sleep instead of waiting for the flag check
                // after Sleep.
                bStopThread = true;
                manualWatchListEvent.Set();
                manualAddListEvent.Set();
                if (TimeoutMsgsListThread != null)
                {
                    TimeoutMsgsListThread.Abort();
                    TimeoutMsgsListThread = null;
                }
            }
            catch (Exception ex)
            {
                if (LogEvent != null) LogEvent.LogError("StopWatchingTimeouts failed: ", ex);
            }
        }

        // initializes the watchdog functionality
        private void StartWatchingTimeouts()
        {
            try
            {
                // Stopping first leaves a single watcher thread; the flag is cleared only after
                // the stop, since the stop sets it. As a background thread it does not keep the
                // process alive.
                StopWatchingTimeouts();
                bStopThread = false;
                TimeoutMsgsListThread = new Thread(new ThreadStart(WatchTimeOuts));
                TimeoutMsgsListThread.IsBackground = true;
                TimeoutMsgsListThread.Start();
            }
            catch (Exception ex)
            {
                if (LogEvent != null) LogEvent.LogError("StartWatchingTimeouts failed: ", ex);
            }
        }

        // just a SLEEP  function. check for timeouts....
        private void WatchTimeOuts()
        {
            TimeOutInfo MsgData;

            try
            {
                do
                {
                    lock (syncRoot)
                    {
                        // The scan holds syncRoot, like AddListMessage and RemoveWatch, and both
                        // events, so adds and removals wait until this pass has finished.
                        manualWatchListEvent.WaitOne();
                        manualAddListEvent.WaitOne();
                        manualWatchListEvent.Reset();
                        manualAddListEvent.Reset();

                        // j moves in step with the enumerator and is the index RemoveAt needs.
                        int j = 0;
                        IEnumerator myEnumerator = Instance.TimeoutMsgsList.GetEnumerator();

                        bool bHasNext = myEnumerator.MoveNext();
                        while ((Instance.TimeoutMsgsList.Count > j) && bHasNext==true)
                        {
                            MsgData = (TimeOutInfo)myEnumerator.Current;
                            // An entry whose end time equals now or is earlier counts as expired.
                            if (MsgData.EndDateTime > DateTime.Now)
                            {
                                bHasNext = myEnumerator.MoveNext();
                                j++;
                                continue;
                            }
                            // The entry is removed before the callback runs, so a RemoveWatch made
                            // from inside the callback cannot find it. The events are released
                            // while the callback runs, so it can add and remove watches itself, and
                            // a callback that fails is logged without ending this thread.
                            Instance.TimeoutMsgsList.RemoveAt(j);
                            manualAddListEvent.Set();
                            manualWatchListEvent.Set();
                            try
                            {
                                Instance.MsgConsumerTOCallback(MsgData.RefTransNumber, MsgData.UserObj);
                            }
                            catch (Exception ex)
                            {
                                if (LogEvent != null) LogEvent.LogError("WatchTimeOuts callback failed: ", ex);
                            }
                            manualWatchListEvent.Reset();
                            manualAddListEvent.Reset();
                            // RemoveAt invalidates the enumerator, so a new one starts at j, which
                            // now holds the entry after the removed one, and j is not advanced.
                            // When nothing remains past j, the while condition ends the pass.
                            if (Instance.TimeoutMsgsList.Count > j)
                            {
                                myEnumerator = Instance.TimeoutMsgsList.GetEnumerator(j, Instance.TimeoutMsgsList.Count - j);
                                bHasNext = myEnumerator.MoveNext();
                            }
                        }
                        // The events and the lock are released before sleeping, so adds and
                        // removals can proceed during the wait.
                        manualAddListEvent.Set();
                        manualWatchListEvent.Set();
                    }
                    // Sleeps outside the lock; a stop flag set meanwhile is seen only after
                    // waking, unless the thread is aborted.
                    Thread.Sleep(CheckEvery);
                }
                while (bStopThread == false);
            }
            catch
            {
                // Reached when the loop throws, including an abort from StopWatchingTimeouts; the
                // events are set again so waiters are not left blocked.
                manualAddListEvent.Set();
                manualWatchListEvent.Set();
            }
        }
        #endregion
    }
}
