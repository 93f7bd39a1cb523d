using System.Runtime.CompilerServices;
using System.Security;

/// <summary>
/// Framework Package constants
/// Do not edit. This file is auto-generated.
/// </summary>
namespace Microsoft.WindowsAppSDK.Runtime.Packages
{
    internal class Framework
    {
        internal const string PackageFamilyName = "Microsoft.WindowsAppRuntime.2_8wekyb3d8bbwe";
    }
    internal class Main
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Main.2_8wekyb3d8bbwe";
    }

    internal class Singleton
    {
        internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Singleton_8wekyb3d8bbwe";
    }
}

/// <summary>
/// Framework (DDLM) Package constants
/// Do not edit. This file is auto-generated.
/// </summary>
namespace Microsoft.WindowsAppSDK.Runtime.Packages.DDLM
{
    internal class X86
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.2.3.1.0-x8_8wekyb3d8bbwe";
    }
    internal class X64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.2.3.1.0-x6_8wekyb3d8bbwe";
    }
    internal class Arm64
    {
        internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.2.3.1.0-a6_8wekyb3d8bbwe";
    }
}
