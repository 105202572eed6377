/*
 * A WindowsFormsHost that keeps focus and Alt-key mnemonics working between WPF and the hosted
 * Windows Forms controls. When the child changes, it records the root of the child's parent chain
 * as windowsFormsAdapter and registers a DialogCharMessageFilter in the Windows Forms message
 * loop. The filter passes WM_SYSCHAR messages aimed at non-WinForms windows to that root. When the
 * root handles one, the host becomes the focused element of its WPF focus scope. Focus arriving
 * from a WPF menu is forwarded to the innermost active Windows Forms control, and Dispose removes
 * the filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;
using MenuItem = System.Windows.Controls.MenuItem;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Um Windows Forms Komponente in WPF einzubetten
    /// </summary>
public partial class WindowsFormsHostWorkaround : WindowsFormsHost
{
    /// <summary>
    /// Internal so DialogCharMessageFilter can pre-process messages through it; it holds the
    /// topmost control found by FindWindowsFormsAdapter.
    /// </summary>
    internal System.Windows.Forms.Control windowsFormsAdapter;

    private DialogCharMessageFilter messageFilter;

    protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
    {
        System.Runtime.InteropServices.HandleRef result = base.BuildWindowCore(hwndParent);

        // Attached once the native window is built; each later child assignment refreshes the
        // adapter and registers a new filter.
        ChildChanged += delegate
        {
            if (Child != null)
            {
                windowsFormsAdapter = FindWindowsFormsAdapter(Child);
                messageFilter = new DialogCharMessageFilter(this);
                Application.AddMessageFilter(messageFilter);
            }
        };
        return result;
    }

    public override bool TabInto(TraversalRequest request)
    {
        // After a successful tab in as First, the host is recorded as focused in its WPF focus
        // scope.
        if ((base.TabInto(request)) && (request.FocusNavigationDirection == FocusNavigationDirection.First)) 
            NotifyFocusWithinHost();

        return base.TabInto(request);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) 
            Application.RemoveMessageFilter(messageFilter);

        base.Dispose(disposing);
    }

    protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        if (e.NewFocus == this)
        {
            // Only focus coming back from a WPF Menu or MenuItem is redirected, so closing a menu
            // returns focus to the Windows Forms control that was active.
            if ((e.OldFocus is MenuItem) || (e.OldFocus is System.Windows.Controls.Menu))
            {
                if (windowsFormsAdapter != null)
                {
                    var container = windowsFormsAdapter as ContainerControl;
                    if (container != null)
                    {
                        if (container.ActiveControl != null)
                            FocusActiveControl(container.ActiveControl);
                        else
                            FocusInternal(container);
                    }
                    else
                        FocusInternal(windowsFormsAdapter);
                }
            }
        }
    }

    internal void NotifyFocusWithinHost()
    {
        var focusScope = GetFocusScopeForElement(this);
        // Skipped when the host is already the focused element, so no focus change is raised in
        // that case.
        if ((focusScope != null) && (FocusManager.GetFocusedElement(this) != this))
            FocusManager.SetFocusedElement(focusScope, this);
    }

    private static DependencyObject GetFocusScopeForElement(DependencyObject element)
    {
        // Walks up the visual tree; the result is null when no ancestor is a focus scope.
        while ((element != null) && (!FocusManager.GetIsFocusScope(element)))
            element = VisualTreeHelper.GetParent(element);

        return element;
    }

    private void FocusInternal(Control control)
    {
        // BeginInvoke defers the focus call until the control's thread processes its message
        // queue, after the current WPF focus handling has returned.
        control.BeginInvoke(new Action(() =>
        {
            if (control.CanFocus && !control.ContainsFocus)
                control.Focus();
        }));
    }

    private void FocusActiveControl(Control control)
    {
        // Descends through nested ActiveControl links to the innermost non-container; for example,
        // a Form whose active UserControl has an active TextBox focuses the TextBox. A container
        // with no active control ends the loop without focusing anything.
        var currentControl = control;
        while (currentControl != null)
        {
            var container = currentControl as ContainerControl;

            if (container != null)
                currentControl = container.ActiveControl;
            else
            {
                if (currentControl.CanFocus && !currentControl.ContainsFocus)
                    FocusInternal(currentControl);
                return;
            }
        }
    }

    /// <summary>
    /// Follows Parent until a control has none and returns that root; null input returns null.
    /// </summary>
    private Control FindWindowsFormsAdapter(Control control)
    {
        Control current = control;
        Control parent;
        while (current != null)
        {
            parent = current.Parent;
            if (parent == null)
                return current;
            current = parent;
        }

        return null;
    }
}

public class DialogCharMessageFilter : System.Windows.Forms.IMessageFilter
{
    /// <summary>
    /// Win32 message carrying the character of an Alt+key press.
    /// </summary>
    private const Int32 WM_SYSCHAR = 0x0106;

    /// <summary>
    /// Message filters stay registered with the Windows Forms application, so a weak reference
    /// keeps the filter from holding the host alive.
    /// </summary>
    private WeakReference hostWeakRef;
    private readonly IntPtr WA_ACTIVE = new IntPtr(1);

    public DialogCharMessageFilter(WindowsFormsHostWorkaround host)
    {
        hostWeakRef = new WeakReference(host);
    }

    public Boolean PreFilterMessage(ref Message m)
    {
        // Control.FromHandle is null for windows that are not Windows Forms controls, such as the
        // WPF window, so only Alt+key presses outside the hosted controls are offered to the
        // adapter.
        if ((Control.FromHandle(m.HWnd) == null) && (m.Msg == WM_SYSCHAR))
        {
            if (hostWeakRef.IsAlive)
            {
                var host = hostWeakRef.Target as WindowsFormsHostWorkaround;
                if ((host != null) && (host.windowsFormsAdapter != null))
                {
                    var processed = host.windowsFormsAdapter.PreProcessMessage(ref m);
                    if (processed)
                        host.NotifyFocusWithinHost();

                    // Returning true removes the message from the loop, so it is not dispatched a
                    // second time.
                    return processed;
                }
            }
        }
        return false;
    }
}

}
