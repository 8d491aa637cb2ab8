using System.Windows;
using System.Windows.Interop;

namespace CALTADEX.UIKit {
    public class WPFWindow {

        /// <summary>
        /// Uses the window's handle, so call it after the window has one; percent 0.75 on 1920x1080
        /// gives 1440x810 at offset 240,135.
        /// </summary>
        public static void SizeToScreen(Window w,double percent=0.75) {
            var scr = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle);
            w.Width = scr.Bounds.Width  * percent;
            w.Height = scr.Bounds.Height * percent;
            w.Left = scr.Bounds.Left + (scr.Bounds.Width - w.Width) / 2;
            w.Top = scr.Bounds.Top + (scr.Bounds.Height - w.Height) / 2;
        }
    }
}
