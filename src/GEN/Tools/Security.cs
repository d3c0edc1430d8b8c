/*
 * Encrypts or decrypts the connectionStrings and appSettings sections of a desktop or web
 * application's configuration file, and reports whether either is encrypted. Each public method
 * opens the file through OpenConfigFile. The toggles then pass the named section to
 * ToggleSectionProtection and save the file only when it reports a change. Errors are caught and
 * thrown again to the caller.
 */
using System;
using System.Configuration;
using System.Web.Configuration;
using System.Windows.Forms;

namespace EVVETIA.GEN.Tools
{
    public static class Security
    {
        #region Public Methods

        /// <summary>
        /// An empty pathName means the running executable's configuration, or the web root "~" when
        /// web is true.
        /// </summary>
        public static void ToggleConnectionStringProtection(
              string pathName, bool protect, bool web)
        {
            try
            {
                ToggleConfigurationSectionProtection(pathName, "connectionStrings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void ToggleAppSettingsSectionProtection(
              string pathName, bool protect, bool web)
        {
            try
            {
                ToggleConfigurationSectionProtection(pathName, "appSettings", protect, web);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when either section is encrypted. Returns false when GetSection returns
        /// null for either name, even if the other section is encrypted.
        /// </summary>
        public static bool IsConfigFileProtected(string pathName, bool web)
        {
            System.Configuration.Configuration oConfig = null;
            ConfigurationSection oConSection = null;
            ConfigurationSection oAppSection = null;

            try
            {
                oConfig = OpenConfigFile(pathName, web);

                if (oConfig != null)
                {
                    oConSection = oConfig.GetSection("connectionStrings");
                    oAppSection = oConfig.GetSection(("appSettings"));

                    if (oConSection != null && oAppSection != null)
                        return (oConSection.SectionInformation.IsProtected || oAppSection.SectionInformation.IsProtected);

                    return false;
                }
                else
                {
                    throw new Exception("Cannot find Configuration file: " + pathName);
                }
            }
            catch (Exception e2)
            {
                throw e2;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A null section, a locked section or one already in the requested state changes nothing,
        /// and the file is not saved.
        /// </summary>
        private static void ToggleConfigurationSectionProtection(
            string pathName, string configSection, bool protect, bool web)
        {
            System.Configuration.Configuration oConfig = null;
            ConfigurationSection oSection = null;
            bool blnChanged;

            try
            {
                oConfig = OpenConfigFile(pathName, web);

                if (oConfig != null)
                {
                    blnChanged = false;

                    oSection = oConfig.GetSection(configSection);

                    blnChanged = ToggleSectionProtection(
                                                   oSection, protect);

                    if (blnChanged)
                    {
                        // ForceSave makes Save write the section even where the configuration
                        // system would not count it as modified.
                        oSection.SectionInformation.ForceSave = true;
                        oConfig.Save();
                    }
                }
                else
                {
                    throw new Exception("Cannot find configuration file: " + pathName);
                }
            }
            catch (Exception e2)
            {
                throw e2;
            }
        }

        /// <summary>
        /// For a desktop application, pathName is the executable's path and the .exe.config beside
        /// it is opened, so Tool.exe opens Tool.exe.config. For a web application it is a virtual
        /// path.
        /// </summary>
        private static System.Configuration.Configuration OpenConfigFile(string pathName, bool web)
        {
            System.Configuration.Configuration oConfig = null;

            try
            {
                if (!web)
                {
                    if (string.IsNullOrEmpty(pathName))
                        pathName = Application.ExecutablePath;

                    oConfig = ConfigurationManager.OpenExeConfiguration(pathName);
                }
                else
                {
                    if (string.IsNullOrEmpty(pathName))
                        oConfig = WebConfigurationManager.OpenWebConfiguration("~");
                    else
                        oConfig = WebConfigurationManager.OpenWebConfiguration(pathName);
                }
            }
            catch (Exception e1)
            {
                throw e1;
            }

            return oConfig;
        }


        /// <summary>
        /// Returns true only when it actually encrypted or decrypted the section. A null section,
        /// one locked at element or section level, or one already in the requested state gives
        /// false.
        /// </summary>
        private static bool ToggleSectionProtection(
                            ConfigurationSection oSection, bool protect)
        {
            // Name of the provider built into .NET configuration that uses the Windows Data
            // Protection API.
            const string sDataProtectionProvider = "DataProtectionConfigurationProvider";
            bool blnChanged = false;

            try
            {
                if (oSection != null)
                {
                    if (!oSection.ElementInformation.IsLocked && !oSection.SectionInformation.IsLocked)
                    {
                        if (protect)
                        {
                            if (!oSection.SectionInformation.IsProtected)
                            {
                                blnChanged = true;
                                oSection.SectionInformation.ProtectSection(sDataProtectionProvider);
                            }
                        }
                        else
                        {
                            if (oSection.SectionInformation.IsProtected)
                            {
                                blnChanged = true;
                                oSection.SectionInformation.UnprotectSection();
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e1)
            {
                throw e1;
            }

            return blnChanged;
        }



        #endregion Private Methods
    }
}
