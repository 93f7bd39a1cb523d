using System.Runtime.CompilerServices;
using System.Security;

/// <summary>
/// Global constants
/// Do not edit. This file is auto-generated.
/// </summary>
namespace Microsoft.WindowsAppSDK.Runtime
{
    internal class Identity
    {
        internal const string Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
        internal const string PublisherId = "8wekyb3d8bbwe";
    }
    internal class Version
    {
        internal const UInt16 Major = 2;
        internal const UInt16 Minor = 3;
        internal const UInt16 Build = 1;
        internal const UInt16 Revision = 0;
        internal const ulong UInt64 = 0x0002000300010000;
        internal const string DotQuadString = "2.3.1.0";
    }
}
