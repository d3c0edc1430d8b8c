/*
 * Polls a condition every 20 milliseconds until it holds or the time limit passes.
 */
using System;
using System.Threading;

namespace EVVETIA.GEN.Tools.Tests
{
    static class Wait
    {
        /// <summary>Polls the condition for up to ms milliseconds.</summary>
        public static bool Until(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                // The condition is tested before the deadline, so a success just at the limit
                // still counts.
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
