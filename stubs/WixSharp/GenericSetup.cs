// Stand-in for WixSharp.UI's GenericSetup and WixSharp's WindowsInstaller.MsiInterop (not served): only
// the members the installer 411 calls. GenericSetup runs the package through msi.dll
// (MsiInstallProduct with the given property string) on a worker thread and raises SetupStarted and
// SetupComplete around it; msi.dll is Windows-only, so here the run ends at once with
// ERROR_INSTALL_FAILURE (1603) as MsiErrorCode. No progress messages are relayed.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace WixSharp.UI
{
    public class GenericSetup
    {
        public const int ErrorInstallFailure = 1603;

        private readonly string _msiFile;

        public event Action SetupStarted;
        public event Action SetupComplete;
        public event EventHandler ActionStarted;
        public event EventHandler ProgressChanged;

        public int MsiErrorCode { get; private set; }
        public int ProgressTotal { get; private set; }
        public int ProgressCurrentPosition { get; private set; }
        public string CurrentActionName { get; private set; }

        public GenericSetup(string msiFile, bool enableLoging = true)
        {
            _msiFile = msiFile;
        }

        public void StartInstall(string msiParams = null)
        {
            Run(msiParams);
        }

        public void StartRepair(string msiParams = null)
        {
            Run(msiParams);
        }

        public void StartUninstall(string msiParams = null)
        {
            Run("REMOVE=ALL " + msiParams);
        }

        private void Run(string commandLine)
        {
            new Thread(() =>
            {
                SetupStarted?.Invoke();
                try
                {
                    MsiErrorCode = (int)global::WindowsInstaller.MsiInterop.MsiInstallProduct(_msiFile, commandLine ?? string.Empty);
                }
                catch (DllNotFoundException)
                {
                    MsiErrorCode = ErrorInstallFailure;
                }
                SetupComplete?.Invoke();
            }) { IsBackground = true }.Start();
        }
    }
}

namespace WindowsInstaller
{
    public enum MsiError : uint
    {
        Success = 0,
        InvalidParameter = 87,
        MoreData = 234,
        UnknownProperty = 1608,
        UnknownProduct = 1605,
        InstallFailure = 1603
    }

    public static class MsiInterop
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MsiError MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref uint len);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiInstallProduct(string packagePath, string commandLine);
    }
}
