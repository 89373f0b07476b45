/*
 * Gathers product identity and version values as compile-time constants, deriving the local
 * database instance name from the internal major version.
 */
namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    class ZALRONIXVersionInfo
    {
        public const string CompanyName = "Contoso Systems, Inc.";
        public const string LegalTrademark = "BelneLia is a registered trademark of Contoso Systems, Inc.";
        public const string LegalCopyright = "Copyright © Contoso Systems, Inc. 2008-2016";
        public const string ProductName = "Contoso Fidelis Reliability";
        public const string VisibleVersionName = "V10";
        /// <summary>
        /// These numbers are kept apart from LegalCopyright, so editing one doesn't update the
        /// other.
        /// </summary>
        public const short CopyrightFrom = 2008;
        public const short CopyrightTo = 2016;
        public const string FileVersion = "36.0.0.1019";
        public const string InternalMajorVersion = "36";
        public const string InternalMinorVersion = "0";
        /// <summary>
        /// Folded at compile time: major version "36" gives "ZALRONIXInstance36", so changing the
        /// major version changes the instance name.
        /// </summary>
        public const string LocalDBInstanceName = "ZALRONIXInstance" + InternalMajorVersion;
    }
}
