using System;
using System.IO;
using System.Threading;
using EVVETIA.GEN.Tools;
using Microsoft.Win32;

namespace EVVETIA.GEN.Tools.Example
{
    /// <summary>
    /// Sends messages of different priorities through a CPQueueManager whose consumer logs each one
    /// through LogMessages, then prints what reached the log file.
    /// </summary>
    class Program
    {
        static LogMessages log;
        static int logged = 0;

        static void LogEachMessage(object msg)
        {
            PQueueObject packet = (PQueueObject)msg;
            log.LogMessage("priority " + packet.iPriority + ": " + packet.QueuedObject);
            Interlocked.Increment(ref logged);
        }

        static void Main()
        {
            // The host's part: every Windows machine has this key, Mono's registry does not.
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog").Close();
            log = new LogMessages("Example");
            log.EnableFileLogging("example.log", false);

            CPQueueManager queue = new CPQueueManager(LogEachMessage, ref log);
            queue.EnqueueMessage("daily report", 1);
            queue.EnqueueMessage("disk almost full", 5);
            queue.EnqueueMessage("server down", 9);
            queue.PumpMessages(true);
            while (logged < 3) Thread.Sleep(50);
            queue.StopQueue();

            Console.WriteLine("--- example.log ---");
            Console.Write(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "example.log"));

            // Spoken and beep feedback: on Mono the stand-ins in stubs/ print what they would play.
            CAudioFeedback audio = new CAudioFeedback();
            audio.Play("three messages logged");
            mySpeaker.Beep(880, 300);
            audio.Dispose();
        }
    }
}
