/*
 * Release constants whose MajorMinor and VersionTag AccessWindowsAppSDK passes to
 * Bootstrap.TryInitialize.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Microsoft.WindowsAppSDK
{
    internal class Release
    {
        internal const UInt16 Major = 2;
        internal const UInt16 Minor = 3;
        internal const UInt16 Patch = 1;
        /// <summary>
        /// Major sits in the high 16 bits and Minor in the low 16: (2 &lt;&lt; 16) | 3 =
        /// 0x00020003.
        /// </summary>
        internal const UInt32 MajorMinor = 0x00020003;
        internal const string Channel = "stable";
        internal const string VersionTag = "";
        internal const string VersionShortTag = "";
        internal const string FormattedVersionTag = "";
        internal const string FormattedVersionShortTag = "";
    }
}
