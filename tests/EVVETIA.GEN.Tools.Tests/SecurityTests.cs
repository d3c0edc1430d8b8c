/*
 * Tests Security's config-protection calls against throwaway programs. Program writes an empty
 * .exe and a sibling .config holding the given sections, and returns the exe path that Security
 * expects.
 */
using System;
using System.IO;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    /// <summary>Mono cannot save a section it has just protected, so only what changes nothing runs here.</summary>
    public class SecurityTests
    {
        static string Program(string sections)
        {
            string exe = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
            File.WriteAllText(exe, "");
            // The config takes the executable's path plus ".config", the name used for an
            // executable's configuration.
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>" + sections + "</configuration>");
            return exe;
        }

        const string Plain = "<connectionStrings><add name=\"db\" connectionString=\"Data Source=x\" /></connectionStrings>"
            + "<appSettings><add key=\"a\" value=\"1\" /></appSettings>";

        [Fact]
        public void PlainSectionsAreNotProtected()
        {
            Assert.False(Security.IsConfigFileProtected(Program(Plain), false));
            Assert.False(Security.IsConfigFileProtected(Program("<appSettings />"), false));
        }

        [Fact]
        public void MissingFileThrows()
        {
            // ThrowsAny accepts any exception type, since only the failure itself is checked.
            Assert.ThrowsAny<Exception>(() => Security.IsConfigFileProtected(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe"), false));
        }

        [Fact]
        public void UnprotectingPlainSectionsLeavesTheFileAsItWas()
        {
            string exe = Program(Plain);
            string before = File.ReadAllText(exe + ".config");
            Security.ToggleConnectionStringProtection(exe, false, false);
            Security.ToggleAppSettingsSectionProtection(exe, false, false);
            // Identical text shows that neither call changed the file.
            Assert.Equal(before, File.ReadAllText(exe + ".config"));
        }
    }
}
