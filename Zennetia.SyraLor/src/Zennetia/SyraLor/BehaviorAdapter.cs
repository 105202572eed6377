/*
 * Relays Windows Forms mouse and keyboard events: internal On* methods, called from within the
 * assembly, raise the matching public event with the original sender and arguments passed through
 * unchanged. Each event also has an internal Toggle property whose value depends only on whether
 * that event currently has a subscriber. SenderObjects is a separate plain holder that pairs a
 * sender with an item.
 */
using System;
using System.Windows.Forms;
using NativeInterop;

namespace Zennetia.SyraLor
{
    public class BehaviorAdapter
    {
        /// <summary>
        /// Internal, so code outside the assembly cannot create an adapter; it can only subscribe
        /// to one it is given.
        /// </summary>
        internal BehaviorAdapter()
        {
        }

        public event MouseEventHandler MouseWheelEvent;
        public event EventHandler MouseLeaveEvent;
        public event MouseEventHandler MouseUpEvent;
        public event MouseEventHandler MouseDownEvent;
        public event MouseEventHandler MouseMoveEvent;

        internal void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // A null delegate means no handler is attached, so the call is skipped instead of
            // throwing NullReferenceException; every On* method follows this pattern.
            if (MouseWheelEvent != null) MouseWheelEvent(sender, e);
        }

        internal void OnMouseLeave(object sender, EventArgs e)
        {
            if (MouseLeaveEvent != null) MouseLeaveEvent(sender, e);
        }

        internal void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (MouseUpEvent != null) MouseUpEvent(sender, e);
        }

        internal void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (MouseDownEvent != null) MouseDownEvent(sender, e);
        }

        internal void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MouseMoveEvent != null) MouseMoveEvent(sender, e);
        }

        /// <summary>
        /// Key events are relayed exactly like the mouse events above.
        /// </summary>
        public event KeyEventHandler KeyUpEvent;
        public event KeyEventHandler KeyDownEvent;

        internal void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (KeyUpEvent != null) KeyUpEvent(sender, e);
        }

        internal void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (KeyDownEvent != null) KeyDownEvent(sender, e);
        }

        /// <summary>
        /// Each state property re-reads its event field on every get, so the result changes as
        /// handlers are added or removed.
        /// </summary>
        internal Toggle MouseWheelState
        {
            get { return MouseWheelEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle MouseLeaveState
        {
            get { return MouseLeaveEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle MouseUpState
        {
            get { return MouseUpEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle MouseDownState
        {
            get { return MouseDownEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle MouseMoveState
        {
            get { return MouseMoveEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle KeyUpState
        {
            get { return KeyUpEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }

        internal Toggle KeyDownState
        {
            get { return KeyDownEvent != null ? Toggle.Disabled : Toggle.Enabled; }
        }
    }

    /// <summary>
    /// Object and object are the same type, so both public fields accept any value, including null.
    /// </summary>
    public class SenderObjects
    {
        public object Sender;
        public Object Item;
    }
}
