using System;
using System.Reflection;
using System.Resources;

namespace Sap.Data.Hana
{
    internal class Strings
    {
        private static string c_resourceName = "Sap.Data.Hana.Strings";

        /// <summary>
        /// Initialized once per process from GetLanguage, so the resource name chosen by
        /// GetResourceName follows whatever that returns.
        /// </summary>
        public static string Language = GetLanguage();

        // Miscellaneous String Resource Identifiers:
        public const string MiscCancelled = "MiscCancelled";
        public const string MiscExample = "MiscExample";
        /// <summary>
        /// The value differs from the constant's name; lookups use "Failed" as the resource key.
        /// </summary>
        public const string MiscFailed = "Failed";
        public const string MiscFoundVSInstance = "MiscFoundVSInstance";
        public const string MiscInstalling = "MiscInstalling";
        public const string MiscOptKey = "MiscOptKey";
        public const string MiscOpts = "MiscOpts";
        public const string MiscSucceeded = "MiscSucceeded";
        public const string MiscUninstalling = "MiscUninstalling";

        // Error String Resource Identifiers:
        public const string Err = "Err";
        public const string ErrDupOpt = "ErrDupOpt";
        public const string ErrExclusiveOptMultiSpecified = "ErrExclusiveOptMultiSpecified";
        public const string ErrExclusiveOptMissing = "ErrExclusiveOptMissing";
        public const string ErrOptArgMissing = "ErrOptArgMissing";
        public const string ErrOptMissing = "ErrOptMissing";
        public const string ErrHANALocationNotFound = "ErrHANALocationNotFound";
        public const string ErrUnrecognizedOpt = "ErrUnrecognizedOpt";

        // Command-line Option Usage String Resource Identifiers:
        public const string OptUsageHelp = "OptUsageHelp";
        public const string OptUsageInstall = "OptUsageInstall";
        public const string OptUsageLang = "OptUsageLang";
        public const string OptUsageLog = "OptUsageLog";
        public const string OptUsageSilent = "OptUsageSilent";
        public const string OptUsageUninstall = "OptUsageUninstall";
        public const string OptUsageUninstallAll = "OptUsageUninstallAll";
        public const string OptUsageHanaLocation = "OptUsageHanaLocation";
        public const string OptUsageVersion = "OptUsageVersion";

        public const string VSNotFound = "VSNotFound";
        /// <summary>
        /// Returns null when the key is absent from the chosen resources; the neutral fallback only
        /// runs when loading throws.
        /// </summary>
        public static String GetString(String name)
        {
            string s;
            ResourceManager rm;

            // First try to load an official resource dll for a particular locale.
            // This may fail if:
            //         - We're installed but we don't have a resource dll for this locale.
            try
            {
                rm = new ResourceManager(GetResourceName(), Assembly.GetExecutingAssembly());
                s = rm.GetString(name);
            }
            catch (Exception)
            {
                // If something went wrong then fall back to the neutral resources. This
                // may blow up but let it, we have nothing left to try (and something is
                // very wrong if it does blow up).

                rm = new ResourceManager(c_resourceName, Assembly.GetExecutingAssembly());
                s = rm.GetString(name);
            }
            return s;
        }

        private static string GetResourceName()
        {
            // Only these codes select a satellite resource name; any other language, including
            // null, falls through to the neutral name.
            string[] Codes = { "de", "fr", "ja", "zh" };
            foreach (string s in Codes)
            {
                // Case-insensitive match, so "DE" and "de" both give "Sap.Data.Hana.Strings.de".
                if (String.Compare(s, Language, true) == 0)
                {
                    return String.Format("{0}.{1}", c_resourceName, s); ;
                }
            }

            // Default!
            return c_resourceName;
        }

        // Returns the language; always english.
        //
        public static string GetLanguage()
        {
            string language = "en";
            return language;
        }
    }
}
