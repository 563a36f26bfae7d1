using System;
using System.Runtime.InteropServices;

namespace ZEROShared
{
    /// <summary>
    /// Desktop Window Manager calls used for the glass frame.
    /// </summary>
    public static class VistaApi
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(ref bool pfEnabled);
    }
}
