/*
 * Default mouse and keyboard handling for the map control: wheel zoom, box zoom, hand-drag
 * panning, edge panning, and Shift and Ctrl modifiers. The control forwards an input event here
 * unless its custom behavior adapter takes it. This class reads and writes the control's private
 * interaction state (mouseIsDown, currentDrag, edgePanning, pendingCenter, mouseButton) directly.
 * MouseDown picks a drag mode or starts the edge pan timer, MouseMove draws the rubber band, moves
 * the center or sets edge cursors, and MouseUp ends the mode by zooming to the box or restoring
 * map quality. Most calls into the map run with the control's repository swapped in as the
 * thread's current repository, and the previous one is put back afterwards.
 */
namespace Zennetia.SyraLor {
    public partial class MapCtrl: System.Windows.Forms.UserControl, IMap {
        /// <summary>
        /// One instance per control, created in the control's constructor. It keeps press points,
        /// the drag anchor and edge pan state between events, so a drag depends on MouseDown,
        /// MouseMove and MouseUp arriving in that order.
        /// </summary>
        public sealed class DefaultBehavior {
            private MapCtrl owner;
            /// <summary>
            /// True on a version 2 runtime. MouseUp reads it to decide whether the end of an edge
            /// pan asks the next render to put back the center saved before the last pan step.
            /// </summary>
            private bool isRuntimeV2 = System.Environment.Version.Major == 2;
            /// <summary>
            /// Draws the box outline with XOR. Drawing the same rectangle twice restores the pixels
            /// underneath, which is how MouseMove erases the previous outline before drawing the
            /// new one.
            /// </summary>
            private Zennetia.SyraLor.ImageUtils.RubberbandRectangle rubberband = new Zennetia.SyraLor.ImageUtils.RubberbandRectangle();
            /// <summary>
            /// Geographic point that was under the cursor when a hand drag started. MouseMove
            /// shifts the center so that this point stays under the cursor.
            /// </summary>
            private LatLon dragStartLocation;
            /// <summary>
            /// Created on the first press inside the edge band and reused for later edge pans.
            /// DisposeEdgePanTimer releases it when the control is disposed.
            /// </summary>
            private System.Windows.Forms.Timer edgePanTimer;
            /// <summary>
            /// Set by MouseMove while the cursor is inside the edge band, and kept set in the
            /// middle area during an active edge pan. When it is true, MouseDown starts edge
            /// panning instead of a drag.
            /// </summary>
            private bool inEdgeZone;
            /// <summary>
            /// Guards the Shift swap in KeyDown, so key repeat while Shift is held does not flip
            /// the drag mode back and forth.
            /// </summary>
            private bool shiftToggled;
            /// <summary>
            /// While Ctrl is held, each wheel notch uses a factor of 1.1 instead of 2.1.
            /// </summary>
            private bool fineZoom;
            /// <summary>
            /// startX and startY hold the press point in client pixels. currentX and currentY hold
            /// the latest move point, which the edge pan timer also reads to steer.
            /// </summary>
            private int startX;
            private int startY;
            private int currentX;
            private int currentY;
            internal System.Windows.Forms.MouseEventArgs lastMouseEvent;
            internal DefaultBehavior(MapCtrl owner) {
                // Every handler reads and changes the owning control's private state through this
                // reference.
                this.owner = owner;
            }
            /// <summary>Stops and disposes the edge pan timer.</summary>
            internal void DisposeEdgePanTimer() {
                // Does nothing when no edge pan ever started, because the timer is then still
                // null.
                if (edgePanTimer != null) {
                    edgePanTimer.Enabled = false;
                    edgePanTimer.Dispose();
                }
            }
            /// <summary>Control default behavior for mouse wheel zooming</summary>
            public void MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
                // Zooms by a fixed factor per wheel notch, clamped to MinZoom and MaxZoom. In
                // hand-drag mode it also keeps the point under the cursor fixed. Nothing happens
                // while the UI or zooming is disabled.
                if (!owner.uiEnable || !owner.zoomEnable)
                    return;
                // The map reads its data through the thread's current repository. The control's
                // repository is swapped in here, and the previous one is restored at the end of
                // the method.
                Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = owner.ActiveRepository;
                // Kept so that a zoom left unchanged by clamping causes no cancel, redraw or
                // event.
                double oldZoom = owner.map.Zoom;
                double newZoom;
                double factor = 2.1;
                if (fineZoom)
                    factor = 1.1;
                // Integer division counts whole notches. Zoom 100 with Delta -120 gives 210; with
                // Delta 240 it gives 100 / 4.2 = about 23.8. A delta below one notch scales by the
                // matching fractional power of the factor.
                if (e.Delta / 120 == 0)
                    newZoom = owner.map.Zoom / System.Math.Pow(factor, e.Delta / 120.0);
                else if (e.Delta < 0)
                    newZoom = owner.map.Zoom * factor * (e.Delta / -120);
                else 
                    newZoom = owner.map.Zoom / (factor * (e.Delta / 120));
                // A bound of zero or less means no limit. Example: MaxZoom 50 and a computed 210
                // give 50, while MaxZoom 0 leaves 210.
                if (owner.MaxZoom > 0 && newZoom > owner.MaxZoom)
                    newZoom = owner.MaxZoom;
                if (owner.MinZoom > 0 && newZoom < owner.MinZoom)
                    newZoom = owner.MinZoom;
                // Any asynchronous render is cancelled first, so it does not finish with the old
                // zoom.
                if (oldZoom != newZoom) {
                    owner.map.CancelAsync();
                    // Coordinates must be strictly inside the control. A cursor at x 0 or y 0
                    // therefore falls back to zooming about the center.
                    bool insideX = e.X > 0 && e.X < owner.Size.Width;
                    bool insideY = e.Y > 0 && e.Y < owner.Size.Height;
                    // Zooming about the cursor is skipped when the result equals MaxZoom. The
                    // first two tests use the non-short-circuit &, so all three flags are
                    // evaluated.
                    if (owner.DragBehavior == Zennetia.SyraLor.DragBehavior.Hand & insideX & insideY && newZoom != owner.MaxZoom) {
                        // Centers on the point P under the cursor, applies the zoom, then centers
                        // on the pixel mirrored through the middle, which brings P back under the
                        // cursor. Example: on a 300x200 control with the cursor at (50,40), the
                        // new center is pixel (250,160), 100 right of and 60 below the middle. P,
                        // now in the middle, therefore moves to (150-100, 100-60) = (50,40).
                        owner.map.Center = owner.XYtoLatLon(e.X, e.Y);
                        owner.map.Zoom = newZoom;
                        owner.map.Center = owner.XYtoLatLon((owner.Size.Width - e.X), (owner.Size.Height - e.Y));
                        dragStartLocation = owner.map.Center;
                        startX = e.X;
                        startY = e.Y;
                    }
                    else 
                        owner.map.Zoom = newZoom;
                    // Drops the back buffer, whose zoom no longer matches, and schedules a redraw.
                    owner.InvalidateAll();
                    // Here the zoom level event is raised only for a GeoStream repository.
                    if (owner.ActiveRepository is Zennetia.SyraLor.Repositories.GeoStreamRepository && owner.OnZoomLevelChanged != null)
                        owner.OnZoomLevelChanged(this, new System.EventArgs());
                }
                Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
            }
            /// <summary>Hook to allow the map to stop all zooming functions currently in progress</summary>
            public void MouseLeave(object sender, System.EventArgs e) {
                // Releases the capture and cursor clip taken in MouseDown, so the pointer is not
                // left confined to the control after leaving it mid-press.
                if (owner.mouseIsDown) {
                    owner.Capture = false;
                    System.Windows.Forms.Cursor.Clip = owner.savedCursorClip;
                }
                owner.mouseIsDown = false;
            }
            /// <summary>The default behavior of the map should the map be panned or zoomed or other functions be executed</summary>
            public void MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
                // If a different button is released than the one recorded at press time, this
                // returns without ending the drag mode. HandleMouseUp still clears mouseIsDown
                // afterwards.
                if (owner.mouseButton != e.Button)
                    return;
                if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Right) {
                    if (owner.mouseIsDown) {
                        owner.Capture = false;
                        System.Windows.Forms.Cursor.Clip = owner.savedCursorClip;
                    }
                }
                owner.mouseIsDown = false;
                // A map item under the cursor received the press, so the default pan or zoom does
                // not run.
                if (owner.activeMouseHandler != null)
                    return;
                if (!owner.uiEnable || !owner.panEnable)
                    return;
                // Puts back the quality the user last chose, undoing the Panning quality that a
                // hand drag or edge pan set on the map.
                RestoreMapQuality();
                // Ending an edge pan stops the timer and skips the drag cleanup in the else
                // branch.
                if (owner.edgePanning) {
                    edgePanTimer.Enabled = false;
                    edgePanTimer.Stop();
                    owner.edgePanning = false;
                    // Except on a version 2 runtime, the next RenderMap applies the center
                    // recorded in pendingCenter before the last timer step.
                    if (!isRuntimeV2) {
                        owner.restorePendingCenter = true;
                        return;
                    }
                }
                else {
                    switch (owner.currentDrag) {
                        case DragBehavior.Box:
                            Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = owner.ActiveRepository;
                            owner.map.CancelAsync();
                            // A press and release within 10 pixels in both directions counts as a
                            // click. The test uses the last move point, not e.X. Example: a press
                            // at (100,100) with the last move at (105,108) is a click, while
                            // (100,100) to (112,100) zooms to a box.
                            bool isClick = System.Math.Abs((startX - currentX)) < 10 && System.Math.Abs((startY - currentY)) < 10;
                            if (isClick) {
                                if (owner.ClickToCenter)
                                    owner.map.Center = owner.map.XYtoLatLon(currentX, currentY);
                            }
                            else if (owner.zoomEnable) {
                                // Only the far corner is clamped, to the last pixel column and
                                // row, so a release past the right or bottom edge still gives a
                                // box inside the view.
                                int endX = System.Math.Min(e.X, (owner.Width - 1));
                                int endY = System.Math.Min(e.Y, (owner.Height - 1));
                                BoundingBox box = owner.XYtoBoundingBox(startX, startY, endX, endY);
                                owner.ZoomToBoundingBox(box, 0);
                            }
                            // Clearing the drag before rendering lets the control's hit testing on
                            // mouse move run again.
                            owner.currentDrag = DragBehavior.None;
                            // Renders at once instead of waiting for the redraw timer.
                            owner.RenderMap(false);
                            Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                            owner.Cursor = owner.defaultCursor;
                            break;
                        case DragBehavior.Hand:
                            owner.currentDrag = DragBehavior.None;
                            owner.Cursor = owner.defaultCursor;
                            break;
                    }
                }
            }
            /// <summary>Hook to allow the map to start zooming using the mouse</summary>
            public void MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
                // For the left and right buttons, captures the mouse and clips the cursor to the
                // control. It then either starts an edge pan or begins the drag mode configured
                // for that button. Nothing happens while the UI or panning is disabled.
                if (!owner.uiEnable || !owner.panEnable)
                    return;
                if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Right) {
                    owner.Capture = true;
                    // The previous clip is saved so that MouseUp and MouseLeave can restore it.
                    owner.savedCursorClip = System.Windows.Forms.Cursor.Clip;
                    System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(owner.PointToScreen(new System.Drawing.Point(0, 0)), owner.Size);
                    // A press inside the edge band starts continuous panning instead of a drag.
                    if (inEdgeZone) {
                        if (edgePanTimer == null) {
                            edgePanTimer = new System.Windows.Forms.Timer();
                            edgePanTimer.Tick += OnEdgePanTimerTick;
                        }
                        // Ticks every 5 ms, and each tick moves the center toward the cursor.
                        edgePanTimer.Interval = 5;
                        edgePanTimer.Enabled = true;
                        edgePanTimer.Start();
                        OnEdgePanTimerTick(null, null);
                        owner.edgePanning = true;
                        // The Panning quality is set on the map directly, leaving the control's
                        // stored quality for MouseUp to restore.
                        owner.map.MapQuality = Zennetia.SyraLor.MapQuality.Panning;
                        return;
                    }
                    // The right button uses its own configured behavior, separate from the left
                    // button's DragBehavior.
                    DragBehavior behavior = e.Button == System.Windows.Forms.MouseButtons.Left ? owner.leftDragBehavior : owner.rightDragBehavior;
                    switch (behavior) {
                        case DragBehavior.Box:
                            // The rubber band starts as a zero-size box at the press point.
                            // Drawing it now lets the first MouseMove erase it with a second XOR
                            // draw.
                            currentX = startX = e.X;
                            currentY = startY = e.Y;
                            if (owner.zoomEnable) {
                                // There are two drawing paths: a managed Graphics created from the
                                // control, or the overload that takes the control itself.
                                if (NativeInterop.PlatformInfo.UseManagedXor) {
                                    using (System.Drawing.Graphics graphics = owner.CreateGraphics()) {
                                        rubberband.DrawXORRectangle(graphics, startX, startY, currentX, currentY);
                                    }
                                }
                                else 
                                    rubberband.DrawXORRectangle(owner, startX, startY, currentX, currentY);
                            }
                            owner.currentDrag = DragBehavior.Box;
                            owner.Cursor = System.Windows.Forms.Cursors.Default;
                            break;
                        case DragBehavior.Hand:
                            startX = e.X;
                            startY = e.Y;
                            owner.currentDrag = DragBehavior.Hand;
                            // The anchor for the drag is the geographic point under the press,
                            // which MouseMove keeps under the cursor.
                            dragStartLocation = owner.XYtoLatLon(startX, startY);
                            owner.map.MapQuality = Zennetia.SyraLor.MapQuality.Panning;
                            owner.Cursor = MapCtrl.handClosedCursor;
                            break;
                        default:
                            // Any other behavior leaves no drag active, so MouseMove falls through
                            // to edge-zone handling.
                            owner.currentDrag = DragBehavior.None;
                            break;
                    }
                }
            }
            /// <summary>Hook to allow the map to move the map or draw the rubber band</summary>
            public void MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
                // Updates the active drag. It redraws the rubber band for a box, moves the center
                // for a hand drag, or otherwise tracks the cursor and sets edge pan cursors. With
                // the UI or panning disabled it only resets the cursor.
                if (!owner.uiEnable || !owner.panEnable) {
                    owner.Cursor = owner.defaultCursor;
                    return;
                }
                switch (owner.currentDrag) {
                    case DragBehavior.Box:
                        // The previous outline is erased with the same XOR rectangle before the
                        // corner moves. Updating currentX first would leave the old outline on
                        // screen.
                        if (owner.zoomEnable) {
                            if (NativeInterop.PlatformInfo.UseManagedXor) {
                                using (System.Drawing.Graphics graphics = owner.CreateGraphics()) {
                                    rubberband.DrawXORRectangle(graphics, startX, startY, currentX, currentY);
                                }
                            }
                            else 
                                rubberband.DrawXORRectangle(owner, startX, startY, currentX, currentY);
                        }
                        currentX = e.X;
                        currentY = e.Y;
                        if (owner.zoomEnable) {
                            if (NativeInterop.PlatformInfo.UseManagedXor) {
                                using (System.Drawing.Graphics graphics = owner.CreateGraphics()) {
                                    rubberband.DrawXORRectangle(graphics, startX, startY, currentX, currentY);
                                }
                            }
                            else 
                                rubberband.DrawXORRectangle(owner, startX, startY, currentX, currentY);
                        }
                        break;
                    case DragBehavior.Hand:
                        // Moves the center by the difference between the anchor and the point now
                        // under the cursor, which puts the anchor back under the cursor. Example:
                        // with the anchor at longitude -118.0 and the cursor now over -117.8, the
                        // center longitude drops by 0.2. The latitude shift is clamped to plus or
                        // minus 89.999 degrees.
                        LatLon location = owner.XYtoLatLon(e.X, e.Y);
                        double latOffset = System.Math.Max((-89.999), (System.Math.Min(89.999, (dragStartLocation.Lat - location.Lat))));
                        double lonOffset = dragStartLocation.Lon - location.Lon;
                        LatLon newCenter = new LatLon((owner.Center.Lat + latOffset), (owner.Center.Lon + lonOffset));
                        // A center that LatLon reports as invalid is ignored, so the view stays
                        // where it was.
                        if (newCenter.IsValid)
                            owner.Center = newCenter;
                        break;
                    default:
                        // Also stored for the edge pan timer, which steers toward the latest
                        // cursor point.
                        currentX = e.X;
                        currentY = e.Y;
                        // Zones are tested in the order west, east, north, south, with corners
                        // found inside the west and east bands. Example with 15 edge pixels on a
                        // 300x200 control: (10,100) gives PanWest, (10,190) gives PanSW, (150,5)
                        // gives PanNorth and (150,100) gives the default cursor.
                        if (owner.AllowEdgePan) {
                            int x = currentX;
                            int y = currentY;
                            inEdgeZone = true;
                            if (x < owner.edgePanPixels) {
                                owner.Cursor = System.Windows.Forms.Cursors.PanWest;
                                if (y < owner.edgePanPixels)
                                    owner.Cursor = System.Windows.Forms.Cursors.PanNW;
                                else if (y > (owner.Height - owner.edgePanPixels))
                                    owner.Cursor = System.Windows.Forms.Cursors.PanSW;
                            }
                            else if (x > (owner.Width - owner.edgePanPixels)) {
                                owner.Cursor = System.Windows.Forms.Cursors.PanEast;
                                if (y < owner.edgePanPixels)
                                    owner.Cursor = System.Windows.Forms.Cursors.PanNE;
                                else if (y > (owner.Height - owner.edgePanPixels))
                                    owner.Cursor = System.Windows.Forms.Cursors.PanSE;
                            }
                            else if (y < owner.edgePanPixels)
                                owner.Cursor = System.Windows.Forms.Cursors.PanNorth;
                            else if (y > (owner.Height - owner.edgePanPixels))
                                owner.Cursor = System.Windows.Forms.Cursors.PanSouth;
                            else if (owner.edgePanning)
                                owner.Cursor = System.Windows.Forms.Cursors.SizeAll;
                            else {
                                owner.Cursor = owner.defaultCursor;
                                inEdgeZone = false;
                            }
                            // Tells the control's hit testing to reset the cursor once the pointer
                            // reaches a map item.
                            owner.edgePanCursorSet = true;
                        }
                        break;
                }
            }
            /// <summary>Allows the user to toggle from the zoombox to map pan shortcuts.</summary>
            public void KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
                // Undoes the Shift swap from KeyDown when Shift is released. The test compares the
                // whole KeyData with ShiftKey, so modifier flags take part in the match.
                if (shiftToggled && e.KeyData == System.Windows.Forms.Keys.ShiftKey) {
                    if (owner.DragBehavior == DragBehavior.Box)
                        owner.DragBehavior = DragBehavior.Hand;
                    else 
                        owner.DragBehavior = DragBehavior.Box;
                    shiftToggled = false;
                }
                // Releasing Ctrl returns the wheel to the coarse 2.1 factor.
                if (fineZoom && e.KeyData == System.Windows.Forms.Keys.ControlKey)
                    fineZoom = false;
            }
            /// <summary>Allows the user to toggle from the zoombox to map pan shortcuts.</summary>
            public void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
                // While Shift is held, the left drag mode is swapped: Box becomes Hand and any
                // other mode becomes Box. shiftToggled keeps key repeat from swapping it again.
                if (!shiftToggled && e.Shift) {
                    if (owner.DragBehavior == DragBehavior.Box)
                        owner.DragBehavior = DragBehavior.Hand;
                    else 
                        owner.DragBehavior = DragBehavior.Box;
                    shiftToggled = true;
                }
                if (!fineZoom && e.Control)
                    fineZoom = true;
            }
            /// <summary>
            /// One edge pan step. It pulls the cursor point two thirds of the way toward the view's
            /// middle, then moves the center there and schedules a redraw. Example: a
            /// 300-pixel-wide map has its middle at 150, so a cursor at x 295 gives 150 + 145/3 =
            /// 198, shifting the view 48 pixels east per step. Waiting up to 200 ms on renderDone
            /// keeps steps from outrunning rendering.
            /// </summary>
            void OnEdgePanTimerTick(object sender, System.EventArgs e) {
                if (owner.edgePanning) {
                    owner.renderDone.WaitOne(200, false);
                    int x = currentX;
                    int y = currentY;
                    double damping = 3;
                    int centerX = owner.map.Size.Width / 2;
                    int centerY = owner.map.Size.Height / 2;
                    if (x > centerX)
                        x = centerX + (int)((x - centerX) / damping);
                    else 
                        x = centerX - (int)((centerX - x) / damping);
                    if (y > centerY)
                        y = centerY + (int)((y - centerY) / damping);
                    else 
                        y = centerY - (int)((centerY - y) / damping);
                    Zennetia.SyraLor.Repositories.Repository previousRepository = Zennetia.SyraLor.Repositories.Repository.RawCurrentThreadRepository;
                    Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = owner.ActiveRepository;
                    LatLon target = owner.map.XYtoLatLon(x, y);
                    // No move when the damped point already maps to the center, for example with
                    // the cursor exactly in the middle.
                    if (!target.Equals(owner.map.Center)) {
                        // Saved before the move so that MouseUp can ask the next render to return
                        // to this center.
                        owner.pendingCenter = owner.map.Center;
                        owner.map.CancelAsync();
                        owner.map.Center = owner.map.XYtoLatLon(x, y);
                        owner.InvalidateAll();
                    }
                    Zennetia.SyraLor.Repositories.Repository.CurrentThreadRepository = previousRepository;
                }
            }
            /// <summary>
            /// Compares the map's live quality with the one last set through MapQuality. The
            /// control's setter also invalidates, so restoring causes a redraw.
            /// </summary>
            void RestoreMapQuality() {
                if (owner.MapQuality != owner.mapQuality) {
                    owner.MapQuality = owner.mapQuality;
                }
            }
        }
    }
}
