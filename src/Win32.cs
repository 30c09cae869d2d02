using System;
using System.Runtime.InteropServices;
using System.Windows;

internal static class Win32
{
    // You need this code if you use ClientToScreen
    // We define a .Net Framework compatible POINT because Win32's 
    // POINT is not compatible with .Net Framework

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        /// <summary>
        /// Sequential layout keeps X then Y as two 32-bit ints, in the order the native POINT uses.
        /// </summary>
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest value and halves go to even, so 2.5 becomes 2 and
        /// 3.5 becomes 4.
        /// </summary>
        public POINT(Point pt)
        {
            X = Convert.ToInt32(pt.X);
            Y = Convert.ToInt32(pt.Y);
        }
    }


    //This is the API call to convert coordinates
    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);
    [DllImport("user32.dll")]
    internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

}
