/*
 * Tests CAudioFeedback speech, mySpeaker beeps and LogMessages' beep on error. Speech lines go
 * through Console.Out and are caught with Console.SetOut. Beep lines are printed by native code,
 * so NativeOutput points the process's file descriptor 1 at a temporary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class FeedbackTests
    {
        /// <summary>
        /// libc calls that point file descriptor 1 at another file and then back again.
        /// </summary>
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);

        /// <summary>What native code (the Beep stand-in) prints to standard output while action runs.</summary>
        static string[] NativeOutput(Action action)
        {
            string path = Path.GetTempFileName();
            using (FileStream file = new FileStream(path, FileMode.Create))
            {
                // Keeps a copy of descriptor 1 and points 1 at the temporary file. The finally
                // block puts the copy back and closes it, so standard output is restored even if
                // the action throws.
                int saved = dup(1);
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                try { action(); }
                finally { dup2(saved, 1); close(saved); }
            }
            // Read once the stream is closed, then the temporary file is deleted.
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        [Fact]
        public void PlayQueuesTextToTheSynthesizerAtTheRateSet()
        {
            TextWriter console = Console.Out;
            StringWriter spoken = new StringWriter();
            Console.SetOut(spoken);
            try
            {
                CAudioFeedback audio = new CAudioFeedback();
                // The rate set before Play is the rate printed; the volume shows 100 without any
                // call setting it.
                audio.SetRate(5);
                audio.Play("first");
                audio.Play("second");
                Assert.True(Wait.Until(() => spoken.ToString().Contains("second")));

                // While silent, Play drops the text. The 300 ms pause gives "dropped" time to
                // appear, and the final list shows it never did.
                audio.SetSilent(true);
                audio.Play("dropped");
                Thread.Sleep(300);
                audio.SetSilent(false);
                audio.SetRate(2);
                audio.Play("third");
                Assert.True(Wait.Until(() => spoken.ToString().Contains("third")));
                audio.Dispose();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Exactly three lines in order, each with the rate in force when its Play was called.
            Assert.Equal(new[]
            {
                "SpeechSynthesizer: \"first\" rate 5 volume 100",
                "SpeechSynthesizer: \"second\" rate 5 volume 100",
                "SpeechSynthesizer: \"third\" rate 2 volume 100",
            }, spoken.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void TestSpeakerPlaysFiveOctavesDownward()
        {
            // 35 notes at 100 ms each, seven per octave going down: note 0 is 1024 Hz, note 7 is
            // 512 Hz and note 28 is 64 Hz. The last note is 120 Hz.
            string[] notes = NativeOutput(mySpeaker.TestSpeaker);
            Assert.Equal(35, notes.Length);
            Assert.Equal("Beep: 1024 Hz 100 ms", notes[0]);
            Assert.Equal("Beep: 512 Hz 100 ms", notes[7]);
            Assert.Equal("Beep: 64 Hz 100 ms", notes[28]);
            Assert.Equal("Beep: 120 Hz 100 ms", notes[34]);
        }

        [Fact]
        public void AsyncBeepReturnsBeforeTheToneEnds()
        {
            // A 1000 ms AsyncBeep must return in under 500 ms. The 300 ms sleep lets its line
            // reach the file before standard output is put back.
            Stopwatch watch = new Stopwatch();
            string[] lines = NativeOutput(() =>
            {
                watch.Start();
                mySpeaker.AsyncBeep(440, 1000);
                watch.Stop();
                Thread.Sleep(300);
            });
            Assert.True(watch.ElapsedMilliseconds < 500);
            Assert.Equal(new[] { "Beep: 440 Hz 1000 ms" }, lines);
        }

        [Fact]
        public void BeepOnErrorKeepsTheErrorEntry()
        {
            // EnsureEventLogKey is called before LogMessages is made, as Main creates the registry
            // key first.
            Host.EnsureEventLogKey();
            LogMessages log = new LogMessages("FeedbackTests");
            string id = Guid.NewGuid().ToString();
            log.SetActivateBeepOnError(true);
            // Both LogError forms, with and without an exception, beep once at 50 Hz for 200 ms.
            // Each also writes an Error entry to the SYMELOR event log, which is found by the
            // run's GUID.
            string[] beeps = NativeOutput(() =>
            {
                log.LogError("beeped " + id);
                log.LogError("beeped too " + id, new Exception("x"));
            });
            log.SetActivateBeepOnError(false);
            Assert.Equal(new[] { "Beep: 50 Hz 200 ms", "Beep: 50 Hz 200 ms" }, beeps);
            Assert.Equal(2, new EventLog("SYMELOR").Entries.Cast<EventLogEntry>()
                .Count(e => e.Message.Contains(id) && e.EntryType == EventLogEntryType.Error));
        }
    }
}
