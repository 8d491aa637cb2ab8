using System.Windows;
using System.Windows.Interop;

namespace CALTADEX.UIKit {
    public class WPFWindow {

        /// <summary>
        /// Uses the window's handle, so call it after the window has one; percent 0.75 on 1920x1080
        /// gives 1440x810 at offset 240,135. The screen's pixels are turned into the window's
        /// device-independent units first: at 150 percent scaling 1920x1080 is 1280x720.
        /// </summary>
        public static void SizeToScreen(Window w,double percent=0.75) {
            var scr = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle);
            var bounds = Rect.Transform(new Rect(scr.Bounds.Left, scr.Bounds.Top, scr.Bounds.Width, scr.Bounds.Height),
                PresentationSource.FromVisual(w).CompositionTarget.TransformFromDevice);
            w.Width = bounds.Width  * percent;
            w.Height = bounds.Height * percent;
            w.Left = bounds.Left + (bounds.Width - w.Width) / 2;
            w.Top = bounds.Top + (bounds.Height - w.Height) / 2;
        }
    }
}
