// Stand-in for the Windows App SDK bootstrapper: on these machines this library is the runtime, so it always initializes.
namespace Microsoft.Windows.ApplicationModel.DynamicDependency;

public readonly record struct PackageVersion(ulong Version);

public static class Bootstrap
{
    public enum InitializeOptions
    {
        OnNoMatch_ShowUI
    }

    /// <summary>
    /// Every argument is ignored and this stub always succeeds, unlike the real bootstrapper.
    /// </summary>
    public static bool TryInitialize(uint majorMinorVersion, string versionTag, PackageVersion minVersion, InitializeOptions options, out int hresult)
    {
        hresult = 0;
        return true;
    }
}
