/*
 * Checks that WriteTrace reaches the trace listeners. Also checks that WriteToDebugFile appends
 * lines to Debug.txt in the base directory, in call order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class EVVETIAToolsTests
    {
        /// <summary>
        /// A listener that gathers everything written to it, so the test can read the trace text
        /// back.
        /// </summary>
        class Capture : TraceListener
        {
            public string Text = "";
            public override void Write(string message) { Text += message; }
            public override void WriteLine(string message) { Text += message + "\n"; }
        }

        [Fact]
        public void DebugFileAndTraceReceiveTheText()
        {
            // A fresh GUID marks this run's lines, since Debug.txt still holds what earlier runs
            // and tests wrote.
            string id = Guid.NewGuid().ToString();
            Capture trace = new Capture();
            Trace.Listeners.Add(trace);
            EVVETIATools.WriteTrace("trace " + id);
            Trace.Listeners.Remove(trace);
            Assert.Equal("trace " + id + "\n", trace.Text);

            EVVETIATools.WriteToDebugFile("first " + id);
            EVVETIATools.WriteToDebugFile("second " + id);
            string text = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Debug.txt");
            Assert.Contains(" -> first " + id + "\r\n", text);
            Assert.True(text.IndexOf("first " + id) < text.IndexOf("second " + id));
        }
    }
}
