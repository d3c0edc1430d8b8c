using System;
using System.IO;
using Microsoft.Win32;

namespace EVVETIA.GEN.Tools.Tests
{
    /// <summary>What the Windows host has and Mono lacks, and application domains with their own settings.</summary>
    static class Host
    {
        /// <summary>The event log key that every Windows machine has.</summary>
        public static void EnsureEventLogKey()
        {
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\Eventlog").Close();
        }

        /// <summary>
        /// A fresh application domain whose config file holds these appSettings entries: Mono reads
        /// app settings once per domain, so each combination of settings gets its own.
        /// </summary>
        public static AppDomain NewDomain(string appSettings)
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = config;
            return AppDomain.CreateDomain(config, null, setup);
        }
    }
}
