/*
 * The module initializer runs when the assembly loads, before Program.Main, so the runtime is
 * bootstrapped before any push API is used.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    internal class AutoInitialize
    {
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.ApplicationModel.DynamicDependency.BootstrapCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
