/*
 * Holds the package's GUIDs in two forms: string constants, which attributes such as Guid can
 * take, and Guid values parsed when the class is first used.
 */
using System;

namespace Sap.VSPackage.Hana
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    class GuidList
    {
        public const string guidStringObjectFactory = "9A3F69D6-961A-48DA-A202-FF43F75BE4BC";
		public const string guidStringVSPackagePkg = "D61D93BD-6595-4A89-A378-A968CB679373";
        public const string guidStringEditorFactory = "DDD15B1C-8419-4101-8560-4209441F8C66";
        public const string guidStringToolWindowPersistance = "A540C51E-35A4-4F0B-B577-2143DA427452";
        public const string guidStringOptionsPageUltraLite = "4CF9C5D3-1F34-4CED-BD0D-1B974A1E127C";

        public static readonly Guid guidVSPackagePkg = new Guid(guidStringVSPackagePkg);
        /// <summary>
        /// The command set and general options page GUIDs exist only as Guid values, with no string
        /// constant.
        /// </summary>
        public static readonly Guid guidVSPackageCmdSet = new Guid("69C8BE98-99E5-4F87-9690-11AA759ABD8C");
        public static readonly Guid guidEditorFactory = new Guid(guidStringEditorFactory);
        public static readonly Guid guidOptionsPageGeneral = new Guid("35D3375E-601B-40B7-90E4-A76D950DA793");
        /// <summary>
        /// Parses its own literal rather than guidStringOptionsPageUltraLite, so the two must be
        /// kept equal by hand; guidToolWindowPersistance below works the same way.
        /// </summary>
        public static readonly Guid guidOptionsPageUltraLite = new Guid("4CF9C5D3-1F34-4CED-BD0D-1B974A1E127C");
        public static readonly Guid guidToolWindowPersistance = new Guid("A540C51E-35A4-4F0B-B577-2143DA427452");

    }
}
