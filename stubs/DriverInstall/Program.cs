// Stand-in for the maker's driver installer (DriverInstall.exe): not the real program. It cannot
// install a driver, so it reports "OpenSuccessful" and then "install_failed" through WM_COPYDATA to
// the window whose handle is its first argument.
using System;
using System.Runtime.InteropServices;

namespace DriverInstall
{
    public static class Program
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);

        public static int Main(string[] args)
        {
            long handle;
            if (args.Length == 0 || !long.TryParse(args[0], out handle))
                return 1;
            Report(new IntPtr(handle), "OpenSuccessful");
            Report(new IntPtr(handle), "install_failed");
            return 0;
        }

        private static void Report(IntPtr window, string text)
        {
            CopyDataStruct data = new CopyDataStruct { dwData = IntPtr.Zero, cbData = text.Length + 1, lpData = text };
            SendMessage(window, WM_COPYDATA, IntPtr.Zero, ref data);
        }
    }
}
