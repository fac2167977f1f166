/*
 * Interop declarations for the Desktop Window Manager: extending the window frame into the client
 * area, and checking whether composition is enabled.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using MahApps.Metro.Controls;

namespace Client.Wpf {
    class NonClientRegionApi {
        [DllImport("DwmApi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Margins pMarInset);

        /// <summary>
        /// With PreserveSig false, a failing HRESULT throws an exception instead of being returned.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        public static extern bool DwmIsCompositionEnabled();

        public struct Margins {
            public int cxLeftWidth, cxRightWidth, cyTopHeight, cyBottomHeight;
        }
    }
}
