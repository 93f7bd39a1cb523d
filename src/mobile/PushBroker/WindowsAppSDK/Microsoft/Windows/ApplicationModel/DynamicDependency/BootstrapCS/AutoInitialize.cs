/*
 * Starts the Windows App SDK bootstrapper with the release constants and ends the process with the
 * returned error code if initialization fails. Options sets OnNoMatch_ShowUI, so a missing
 * matching runtime shows UI before that exit.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Microsoft.Windows.ApplicationModel.DynamicDependency.BootstrapCS
{
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Bootstrap Function return Code
            int hr = 0;

            // Initialize the Bootstrapper
            if (!Bootstrap.TryInitialize(
                global::Microsoft.WindowsAppSDK.Release.MajorMinor,
                global::Microsoft.WindowsAppSDK.Release.VersionTag,
                new PackageVersion(global::Microsoft.WindowsAppSDK.Runtime.Version.UInt64),
                Options,
                out hr))
            {
                // Exit application and return the hr code
                Environment.Exit(hr);
            }
        }

        internal static Bootstrap.InitializeOptions Options
        {
            get { return Bootstrap.InitializeOptions.OnNoMatch_ShowUI;
            }
        }
    }
}
