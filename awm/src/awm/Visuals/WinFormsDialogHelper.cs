/*
 * Shows a Windows Forms dialog modally over a WPF window. The owner is the application's first
 * visible, non-minimized window, with topmost windows ranked before active ones. If no such window
 * exists, the window containing source is used, then MainWindow; the chosen window's handle is
 * wrapped as an IWin32Window owner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using WF = System.Windows.Forms;

namespace zalnetec.awm.Visuals
{
    internal static class WinFormsDialogHelper
    {
        public static WF.DialogResult ShowDialog(WF.Form dialog, DependencyObject source)
        {
            if (dialog == null)
			{
				throw new ArgumentNullException(nameof(dialog));
			}

            var win = source == null ? null : Window.GetWindow(source);

            // The window found from source is used only when no application window is visible; for
            // example, a visible topmost tool window wins over an active main window.
            var modalWindow = Application.Current?.Windows
                .OfType<Window>()
                .Where(window => window.IsVisible && window.WindowState != WindowState.Minimized)
                .OrderByDescending(window => window.Topmost)
                .ThenByDescending(window => window.IsActive)
                .FirstOrDefault()
                ?? win
                ?? Application.Current?.MainWindow;

            if(modalWindow == null)
            {
                return dialog.ShowDialog();
            }

            // EnsureHandle creates the native window if it does not exist yet, so the owner handle
            // is never zero.
            return dialog.ShowDialog(new Win32Window(new WindowInteropHelper(modalWindow).EnsureHandle()));
        }

        private sealed class Win32Window : WF.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
