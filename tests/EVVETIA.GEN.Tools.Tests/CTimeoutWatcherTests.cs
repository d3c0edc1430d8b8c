/*
 * Tests the static CTimeoutWatcher. InitWatch registers a callback that gets a watch's number and
 * user object when its time runs out. AddWatch adds entries with a duration and an optional unit,
 * and RemoveWatch takes one entry by number. The watcher is static, so its entries carry over
 * between tests, which the assembly runs one at a time.
 */
using System.Collections.Generic;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class CTimeoutWatcherTests
    {
        List<string> expired = new List<string>();

        void OnTimeout(uint number, object userObject)
        {
            lock (expired) expired.Add(number + ":" + userObject);
        }

        [Fact]
        public void ExpiredWatchRaisesTheCallbackOnce()
        {
            // InitWatch takes the log by ref, and a null log is passed here.
            LogMessages log = null;
            // Sets the default unit to seconds so the 1-unit watches expire within the wait.
            CTimeoutWatcher.Granularity = CTimeoutWatcher.eGranularity.Seconds;
            Assert.Equal(CTimeoutWatcher.eGranularity.Seconds, CTimeoutWatcher.Granularity);
            CTimeoutWatcher.InitWatch(OnTimeout, ref log);

            CTimeoutWatcher.AddWatch(1, 101, "first");
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Seconds, 102, "second");
            CTimeoutWatcher.AddWatch(1, 103, "removed");
            // Watch 104 lasts an hour, so it is still pending when the test checks.
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 104, "later");
            Assert.True(CTimeoutWatcher.RemoveWatch(103));

            Assert.True(Wait.Until(() => { lock (expired) return expired.Count >= 2; }));
            // A further 2.5 s gives a repeat callback for 101 or 102, or one for the removed 103,
            // time to show up.
            System.Threading.Thread.Sleep(2500);
            lock (expired)
            {
                // The two callbacks may arrive in either order, so the list is sorted before it is
                // compared.
                expired.Sort();
                Assert.Equal(new[] { "101:first", "102:second" }, expired);
            }
            // An expired watch is gone; one that has not expired is still there.
            Assert.False(CTimeoutWatcher.RemoveWatch(101));
            Assert.True(CTimeoutWatcher.RemoveWatch(104));

            // Dispose drops what is still watched.
            CTimeoutWatcher.AddWatch(5, 105, "dropped");
            CTimeoutWatcher.Dispose();
            Assert.False(CTimeoutWatcher.RemoveWatch(105));
        }

        /// <summary>
        /// Records every call, then throws for 301 and, for 302, adds watch 303 from inside the
        /// callback.
        /// </summary>
        void FailOrRearm(uint number, object userObject)
        {
            lock (expired) expired.Add(number + ":" + userObject);
            if (number == 301) throw new System.InvalidOperationException("consumer failed");
            if (number == 302) CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Seconds, 303, "again");
        }

        [Fact]
        public void WatcherRestartsAfterDisposeAndOutlivesItsCallbacks()
        {
            // A disposed watcher starts again; a callback that throws, or that adds a watch, does
            // not stop it.
            LogMessages log = null;
            // Disposes first so that InitWatch starts a watcher from the stopped state.
            CTimeoutWatcher.Dispose();
            CTimeoutWatcher.Granularity = CTimeoutWatcher.eGranularity.Seconds;
            CTimeoutWatcher.InitWatch(FailOrRearm, ref log);
            CTimeoutWatcher.AddWatch(1, 301, "throws");
            CTimeoutWatcher.AddWatch(1, 302, "rearms");
            // Allows up to 10 s because 303 can only start after 302 has fired, about two seconds
            // of waiting in all.
            Assert.True(Wait.Until(() => { lock (expired) return expired.Contains("303:again"); }, 10000));
            Assert.Equal(new[] { "301:throws", "302:rearms", "303:again" }, expired);
            CTimeoutWatcher.Dispose();
        }

        [Fact]
        public void RemoveWatchTakesOneEntryOfANumber()
        {
            // Two entries share number 201: each RemoveWatch takes one, and the third call finds
            // none.
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 201, null);
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 201, null);
            Assert.False(CTimeoutWatcher.RemoveWatch(299));
            Assert.True(CTimeoutWatcher.RemoveWatch(201));
            Assert.True(CTimeoutWatcher.RemoveWatch(201));
            Assert.False(CTimeoutWatcher.RemoveWatch(201));
        }
    }
}
