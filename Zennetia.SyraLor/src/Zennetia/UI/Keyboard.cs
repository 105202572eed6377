using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Zennetia.UI
{
    /// <summary>
    /// A Virtual Keyboard for PPC or other applications that want a quick Keyboard that doesn't take up too much screen space
    /// </summary>
    public class Keyboard : ControlBase
    {
        /// <summary>
        /// Current Keyboard Layout, Null if no keyboard at index. An array of Row Arrays
        /// </summary>
        /// <remarks>["Row Index/Column Index"]</remarks>
        char[][] currentLayout;

        /// <summary>
        /// Bitmap Cache of the keyboard
        /// </summary>
        Bitmap cachedBitmap;

        /// <summary>
        /// Occurs when user enters data
        /// </summary>
        EventHandler textChangedHandler;

        /// <summary>
        /// Contains the String the Keyboard is entering
        /// </summary>
        private string text = "";

        /// <summary>
        /// Array of Arrays that represent Numerals and relevant characters
        /// </summary>
        private char[][] numericLayout = new char[][]{
                new char[]{'1','2','3','4','5','6','7','8','9','0' },
				new char[]{'!','"','$','%','&','(',')','+','_','<'},
				new char[]{',','.','?',':',';','-',' ','_',' ','@'}
			};

        /// <summary>
        /// Array of Arrays that represent letters, symbols and relevant characters
        /// </summary>
        private char[][] alphaLayout = new char[][]{
				new char[]{'Q','W','E','R','T','Y','U','I','O','P'},
				new char[]{'A','S','D','F','G','H','J','K','L','<'},
				new char[]{'Z','X','C','V','B','N','M','_',' ','#'},
			};

        /// <summary>
        /// Array of Arrays that represent a pinpad
        /// </summary>
        private char[][] pinPadLayout = new char[][]{
				new char[]{'1','2','3'},
				new char[]{'4','5','6'},
				new char[]{'7','8','9'},
				new char[]{'0',' ','<'},
			};

        /// <summary>
        /// Current char being updated by the mouse movements
        /// </summary>
        int currentKey = -1;
        internal KeyboardType keyboardType = KeyboardType.AlphaNumeric;
        private string enabledKeys = "";

        /// <summary>
        /// Base Constructor
        /// </summary>
        public Keyboard()
        {
            currentLayout = alphaLayout;
        }

        /// <summary>
        /// Returns or Sets the Current text entered by the keyboard
        /// </summary>
        public override string Text
        {
            get
            {
                return text;
            }
            set
            {
                // In Numeric mode a few letter keys are mapped onto pin-pad digits; any other
                // character outside '0'..'9' makes the whole assignment a no-op, so neither the
                // text nor the event changes.
                if(Type == KeyboardType.Numeric)
                {
                    var sb = new StringBuilder(value.Length);
                    for(int i = 0; i < value.Length; i++)
                    {
                        char c = value[i];
                        switch(c)
                        {
                            case 'W' : c = '1'; break;
                            case 'E' : c = '2'; break;
                            case 'R' : c = '3'; break;
                            case 'S' : c = '4'; break;
                            case 'D' : c = '5'; break;
                            case 'F' : c = '6'; break;
                            case 'Z' : c = '7'; break;
                            case 'X' : c = '8'; break;
                            case 'C' : c = '9'; break;
                            default:
                                if(value[i] < '0' || value[i] > '9')
                                    return;
                                break;
                        }
                        sb.Append(c);
                    }

                    // Only reached when every character was a digit or one of the mapped letters,
                    // e.g. "WE9" becomes "129".
                    text = sb.ToString();
                }
                else
                    text = value;

                // Raised for every accepted assignment, even when the value equals the current
                // text.
                if(textChangedHandler != null)
                    textChangedHandler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or Sets the Type of keyboard being displayed
        /// </summary>
        public KeyboardType Type
        {
            get
            {
                return keyboardType;
            }
            set
            {
                switch(value)
                {
                    case KeyboardType.Alpha:
                        // The layout arrays are shared and edited in place; in Alpha the "123"
                        // switch key is blanked so it is neither drawn nor acts as a switch.
                        alphaLayout[2][9] = ' ';
                        currentLayout = alphaLayout;
                        break;

                    case KeyboardType.Numeric:
                        currentLayout = pinPadLayout;
                        break;

                    case KeyboardType.AlphaNumeric:
                        // Restores both switch keys that Alpha may have blanked, so "123" and
                        // "abc" toggle between the two layouts.
                        alphaLayout[2][9] = '#';
                        numericLayout[2][9] = '@';
                        currentLayout = alphaLayout;
                        break;
                }
                // Forces a redraw with the new layout on the next paint.
                cachedBitmap = null;
                keyboardType = value;
            }
        }

        /// <summary>
        /// Gets or Sets a string of valid keys to restrict the user by, By Default the string is empty
        /// and the user can press all keys
        /// </summary>
        public string EnabledKeys
        {
            get
            {
                return enabledKeys;
            }
            set
            {
                enabledKeys = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets the number of Rows in the current keyboard
        /// </summary>
        private int RowCount
        {
            get
            {
                return currentLayout.Length;
            }
        }

        /// <summary>
        /// Gets the Number of Columns in the current keyboard
        /// </summary>
        private int ColumnCount
        {
            get
            {
                // Assumes every row has the same length as the first; all three layouts keep that
                // rule.
                return currentLayout[0].Length;
            }
        }

        /// <summary>
        /// Updates the Cached bitmap to reflect contents of the Keyboard
        /// </summary>
        private void UpdateCache()
        {
            if(cachedBitmap != null)
                return;

            // The bitmap matches the control's current size, so a resize must clear the cache
            // first.
            cachedBitmap = new Bitmap(Width, Height);
            var data = cachedBitmap
                .LockBits(new Rectangle(0, 0, cachedBitmap.Width,
                cachedBitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            // Draws through a second bitmap wrapping the locked pixel memory; the lock must stay
            // held until this wrapper and its Graphics are disposed.
            using(var bm = new Bitmap(cachedBitmap.Width, cachedBitmap.Height, data.Stride, PixelFormat.Format32bppRgb, data.Scan0))
            {
                using(var g = Graphics.FromImage(bm))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.FillRectangle(Brushes.Black, new Rectangle(0,0, Width, Height));
                    var f = Font;
                    using(var f2 = new Font(f.FontFamily, f.Size / 2, f.Unit))
                    {
                        // Integer division leaves any remainder of the width or height as an
                        // unused strip at the right or bottom edge.
                        int colW = Width / ColumnCount;
                        int rowH = Height / RowCount;
                        var sf = new StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;
                        for(int i = 0; i < RowCount; i++)
                        {
                            // The gradient spans one row height, so every row of keys gets the
                            // same shading.
                            Brush bLt = new LinearGradientBrush(new Point(0, i * rowH), new Point(0, (i + 1) * rowH), Color.White, Color.Black);
                            Brush bDk = new LinearGradientBrush(new Point(0, i * rowH), new Point(0, (i + 1) * rowH), Color.Black, Color.DarkGray);
                            for(int j = 0; j < ColumnCount; j++)
                            {
                                char c = currentLayout[i][j];
                                // A space marks an empty slot: nothing is drawn and the background
                                // stays black.
                                if(c != ' ')
                                {
                                    bool disabled = false;
                                    // Backspace is always drawn enabled; an empty EnabledKeys
                                    // enables every key.
                                    if(c != '<' && !string.IsNullOrEmpty(enabledKeys)
                                        && enabledKeys.IndexOf(c) == -1)
                                        disabled = true;
                                    var rectF = new RectangleF(j * colW + 1, i * rowH + 1, colW - 2, rowH - 2);
                                    if(disabled)
                                        g.FillEllipse(bDk, rectF);
                                    else
                                        g.FillEllipse(bLt, rectF);

                                    // The label rectangle is offset one pixel up and left of the
                                    // key face.
                                    rectF = new RectangleF(j * colW, i * rowH, colW - 2, rowH - 2);
                                    var txtBrush = disabled ? Brushes.Black : Brushes.White;
                                    // The layout switch keys show a half-size caption instead of
                                    // their own character.
                                    if (currentLayout[i][j] == '#')
                                        g.DrawString("123", f2, txtBrush, rectF, sf);
                                    else if (currentLayout[i][j] == '@')
                                        g.DrawString("abc", f2, txtBrush, rectF, sf);
                                    else
                                        g.DrawString(currentLayout[i][j].ToString(), f, txtBrush, rectF, sf);
                                }
                            }
                        }
                        sf.Dispose();
                    }
                }
            }
            // Must follow disposal of the wrapping bitmap, which still points at the locked
            // memory.
            cachedBitmap.UnlockBits(data);
        }

        /// <summary>
        /// Overriden - Renders the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            UpdateCache();
            e.Graphics.DrawImage(cachedBitmap, 0, 0);
            // The bitmap is rebuilt and released on every paint, so no bitmap is kept between
            // paints.
            ClearCache();
        }

        /// <summary>
        /// Overriden - To Optimize GPR Fault
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Occurs when the user provides keyboard data
        /// </summary>
        public event EventHandler TextChanged
        {
            add
            {
                textChangedHandler += value;
            }
            remove
            {
                textChangedHandler -= value;
            }
        }

        /// <summary>
        /// Overriden - Handles the user pressing keys on the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Despite the names, rowH is the column width and colH the row height; the key index
            // is row * ColumnCount + column.
            int rowH = Width / ColumnCount;
            int colH = Height / RowCount;

            currentKey = e.X / rowH + e.Y / colH * ColumnCount;

            // A point right of or below the last full cell can still map to an index inside range,
            // for example into the next row.
            if(currentKey >= ColumnCount * RowCount || currentKey < 0)
                return;

            char c = currentLayout[currentKey / ColumnCount][currentKey % ColumnCount];

            switch(c)
            {
                case '<':
                    // Backspace on empty text leaves it empty, and it still fires the click sound
                    // and TextChanged.
                    text = text.Substring(0, Math.Max(0, text.Length - 1));
                    break;
                case '@':
                    // Switching layouts also raises TextChanged, although the text does not
                    // change.
                    currentLayout = alphaLayout;
                    ClearCache();
                    Invalidate();
                    break;
                case '#':
                    currentLayout = numericLayout;
                    ClearCache();
                    Invalidate();
                    break;
                // '_' is the visible space key and appends a real space; it is subject to
                // EnabledKeys as '_', not as ' '.
                case '_':
                    if(!string.IsNullOrEmpty(enabledKeys) &&
                        enabledKeys.IndexOf(c) == -1)
                        return;

                    text += " ";
                    break;
                // A blank slot (' ') is drawn empty and is not a key, so it is ignored.
                case ' ':
                    return;
                default:
                    if(!string.IsNullOrEmpty(enabledKeys) &&
                        enabledKeys.IndexOf(c) == -1)
                        return;

                    text += c.ToString();
                    break;
            }

            // Only reached for keys that were accepted; rejected keys return silently.
            DoClickSound();

            if(textChangedHandler != null)
                textChangedHandler(this, new EventArgs());
        }

        /// <summary>
        /// Overriden, Used to finish animation of control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if(currentKey != -1)
            {
                currentKey = -1;
            }
        }

        /// <summary>
        /// Clears the Cached bitmap
        /// </summary>
        private void ClearCache()
        {
            if(cachedBitmap != null)
            {
                cachedBitmap.Dispose();
                cachedBitmap = null;
            }
        }

        /// <summary>
        /// Responds to the control being resized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            ClearCache();
            Invalidate();
        }

        /// <summary>
        /// Dispses of the Controll
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    // Drops subscribers so the disposed control no longer keeps them referenced.
                    textChangedHandler = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
