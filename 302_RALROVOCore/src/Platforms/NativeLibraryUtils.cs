namespace RALROVO.Core.Platforms
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native library loading (written from its callers, the IDE's and the launcher's start,
    /// which point the DLL search at the x86/x64 folder beside the program before anything loads).
    /// Kernel32's SetDllDirectory: Windows only (under Mono it throws EntryPointNotFound/DllNotFound).
    /// </summary>
    public static class NativeLibraryUtils
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetDllDirectoryW(string lpPathName);

        public static bool SetDllDirectory(string path)
        {
            return SetDllDirectoryW(path);
        }
    }
}
