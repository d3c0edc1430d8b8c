using System;

namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// One entry of the CTimeoutWatcher list.
    /// </summary>
    public class TimeOutInfo
    {
        public uint Duration;
        public uint RefTransNumber;
        public DateTime EndDateTime;
        public object UserObj;
    }
}
