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
            LogMessages log = null;
            CTimeoutWatcher.Granularity = CTimeoutWatcher.eGranularity.Seconds;
            Assert.Equal(CTimeoutWatcher.eGranularity.Seconds, CTimeoutWatcher.Granularity);
            CTimeoutWatcher.InitWatch(OnTimeout, ref log);

            CTimeoutWatcher.AddWatch(1, 101, "first");
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Seconds, 102, "second");
            CTimeoutWatcher.AddWatch(1, 103, "removed");
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 104, "later");
            Assert.True(CTimeoutWatcher.RemoveWatch(103));

            Assert.True(Wait.Until(() => { lock (expired) return expired.Count >= 2; }));
            System.Threading.Thread.Sleep(2500);
            lock (expired)
            {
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

        [Fact]
        public void RemoveWatchTakesOneEntryOfANumber()
        {
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 201, null);
            CTimeoutWatcher.AddWatch(1, CTimeoutWatcher.eGranularity.Hours, 201, null);
            Assert.False(CTimeoutWatcher.RemoveWatch(299));
            Assert.True(CTimeoutWatcher.RemoveWatch(201));
            Assert.True(CTimeoutWatcher.RemoveWatch(201));
            Assert.False(CTimeoutWatcher.RemoveWatch(201));
        }
    }
}
