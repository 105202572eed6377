/*
 * Builds a Windows Forms control tree from XML by reflection and positions each child inside a
 * slot. ReadElement turns each element into an object whose type name is the element's namespace
 * URI, a dot and its local name, then applies its attributes. Attributes become property values,
 * event subscriptions, or ControlInfo settings. Each ControlBase keeps a map from its children to
 * their ControlInfo, which layout code later reads through GetInfo and ArrangeChild. The static
 * type-search list, value converters and click callback are shared by every instance.
 */
namespace Zennetia.UI
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Xml;
	using System.Reflection;
	using System.Resources;
	using System.Globalization;
	using System.IO;

	//
	// Summary:
	//     GBXML files let you define a User Interface in an XML file and instantiate it in .NET. 
	// 
	public class ControlBase : Control
	{
        /// <summary>
        /// Turns an attribute string into a value for a property of type t; SetProperty picks one
        /// by the property's exact type.
        /// </summary>
        public delegate object ValConverter(Type t, string val);

        /// <summary>
        /// Per-container map from each child added through AddChild to its layout info; Dispose
        /// disposes only the children listed here.
        /// </summary>
        private Dictionary<Control, ControlInfo> controlMap = new Dictionary<Control,ControlInfo>();
        /// <summary>
        /// Shared by all controls; DoClickSound does nothing while it is unassigned.
        /// </summary>
        public static Clicker ClickSounder;
        public static void DoClickSound()
        {
            if (ClickSounder != null)
                ClickSounder();
        }

        /// <summary>
        /// Hides Control.VisibleChanged and is raised only by this class's Visible setter, on every
        /// set, even when the value does not change.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Hides Control.Visible, so code holding a plain Control reference bypasses this setter
        /// and the event.
        /// </summary>
        public new bool Visible
        {
            get { return visible; }
            set 
            {
                base.Visible = value;
                visible = value;
                if (VisibleChanged != null)
                    VisibleChanged(this, EventArgs.Empty);
            }
        }

        private bool visible=true;

        Color? fore, back;
        /// <summary>
        /// With no parent the colour reads as White. Until a colour is assigned, it follows the
        /// parent's current ForeColor, so a parent change shows up in unset children.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                if (Parent == null)
                    return Color.White;
                if (fore == null)
                    return Parent.ForeColor;
                return base.ForeColor;
            }
            set
            {
                fore = value;
                base.ForeColor = value;
            }
        }

        /// <summary>
        /// Same inheritance rule as ForeColor, using the back field.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                if (Parent == null)
                    return Color.White;
                if (back == null)
                    return Parent.BackColor;
                return base.BackColor;
            }
            set
            {
                back = value;
                base.BackColor = value;
            }
        }

        public bool BackColorIsFromParent
        {
            get
            {
                return back == null;
            }
        }

        /// <summary>
        /// Fills the whole client area with the resolved BackColor, which may be the parent's,
        /// after the base painting.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            e.Graphics.FillRectangle(new SolidBrush(BackColor), new Rectangle(0,0,Width,Height));
        }

        protected void Register(Control c, ControlInfo ci)
        {
            controlMap[c] = ci;
        }
        //
        // Summary:
        //     Add a child to this with associated ControlInfo 
        // 
        public virtual void AddChild(Control child, ControlInfo info)
        {
            // The child is registered before it joins Controls, so its info is already in the map
            // when the collection changes; ResumeLayout(false) does not force an immediate layout.
            SuspendLayout();
            Register(child, info);
            Controls.Add(child);
            ResumeLayout(false);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a control never registered here throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public ControlInfo GetInfo(Control c)
        {
            return controlMap[c];
        }

        internal bool IsRegistered(Control c)
        {
            return controlMap.ContainsKey(c);
        }

        /// <summary>
        /// Runs this control's layout logic directly with null event args, so OnLayout overrides
        /// must accept a null argument.
        /// </summary>
        public void ReLayout()
        {
            OnLayout(null);
        }

        /// <summary>
        /// Returns null when the control has no parent or the parent is not a Panel.
        /// </summary>
        public static Split GetContainingSplit(Control c) 
        {
            if (c.Parent == null)
                return null;
            
            if (!(c.Parent is Panel))
                return null;

            // Looks up the ControlInfo the Panel stored for this child; its Split index picks the
            // split from the panel's SplitRoot.
            ControlInfo info = (c.Parent as ControlBase).GetInfo(c);
            if (info == null)
                return null;

            return (c.Parent as Panel).SplitRoot.GetSplit(info.Split);
        }

        //
        // Summary:
        //     Find control by its name, recursively, from this Control 
        // 
        public virtual Control FindChild(string name)
        {
            // Depth-first search: each child is tested by name and then searched inside before the
            // next sibling is checked, so a nested match under an earlier child wins over a later
            // direct child. Only ControlBase children are searched into. Returns null when nothing
            // matches.
            foreach (Control c in Controls)
            {
                if (c.Name == name)
                    return c;
                if (c is ControlBase)
                {
                    Control v = (c as ControlBase).FindChild(name);
                    if (v != null)
                        return v;
                }
            }
            return null;
        }


        /// <summary>
        /// The reader must be on a start element. parent may be null for the root. inst is the
        /// object whose methods handle events named in attributes. On return the reader is past
        /// this element's end.
        /// </summary>
        internal static Control ReadElement(ControlBase parent, XmlReader xreader, Control inst, ControlInfo info)
        {
            // Read before the attributes, because once the reader moves onto an attribute,
            // IsEmptyElement no longer describes the element.
            bool wasNull = xreader.IsEmptyElement;
            // For example, Button with namespace System.Windows.Forms gives the type name
            // System.Windows.Forms.Button.
            object current = CreateInstance(xreader.NamespaceURI+"."+xreader.LocalName);
            
            // ControlInfo.* attributes fill info here, before AddChild registers it with the
            // parent.
            ReadAttributes(current, xreader, info, inst);

            if (parent != null)
                parent.AddChild((Control)current, info);

            // Moves from the attributes to the next node, skipping whitespace, so the check below
            // sees either content or the closing tag.
            xreader.Read();
            while (xreader.NodeType == XmlNodeType.Whitespace)
                if (!xreader.Read())
                    break;

            // A self-closing element has nothing more to consume. An element with content must be
            // a ControlBase that reads its children; an empty pair just has its end tag skipped.
            if (!wasNull)
                if (xreader.NodeType != XmlNodeType.EndElement)
                {
                    ControlBase container = current as ControlBase;
                    if (container == null)
                        throw new GBXMLException("Expected a Container class - got {0}", current.GetType().ToString());
                    container.ReadChildren(xreader, inst, info);
                }
                else
                    xreader.Read();
            return (Control)current;
        }

        /// <summary>
        /// Each child element gets a fresh ControlInfo. Comments, text and other non-element nodes
        /// are skipped one Read at a time.
        /// </summary>
        internal void ReadChildren(XmlReader xreader, Control inst, ControlInfo currentInfo)
        {
            while (!(xreader.EOF || xreader.NodeType == XmlNodeType.EndElement))
            {
                if (xreader.NodeType == XmlNodeType.Element)
                    ReadElement(this, xreader, inst, new ControlInfo());
                else if (!xreader.Read())
                    break;
            }
            // Consumes this container's closing tag so the caller resumes at the next sibling.
            if (xreader.NodeType == XmlNodeType.EndElement)
                xreader.Read();
        }

        /// <summary>
        /// Classifies the parent's proportions: a 200x100 parent is Wide, 100x200 High, 100x100
        /// Square. It reads Parent without a null check, so a parent is required.
        /// </summary>
        public ContainerShape ControlShape
        {
            get
            {
                if (Parent.Width == Parent.Height)
                    return ContainerShape.Square;
                else if (Parent.Width > Parent.Height)
                    return ContainerShape.Wide;
                else
                    return ContainerShape.High;
            }
        }


        /// <summary>
        /// Type.GetType is tried first, then the registered assemblies in the order they were
        /// added; the first match wins.
        /// </summary>
        private static Type Find(string type)
        {
            Type t = Type.GetType(type);
            if (t != null)
                return t;

            foreach (Assembly asm in searchAsms)
            {
                t = asm.GetType(type);
                if (t != null)
                    return t;
            }
            
            throw new GBXMLException("Could not Find type instance of '{0}", type.ToString());
        }

        /// <summary>
        /// Shared list, seeded by the static constructor with the Windows Forms assembly.
        /// </summary>
        private static List<Assembly> searchAsms = new List<Assembly>();

        public static void AddSearchAssembly(Assembly asm)
        {
            searchAsms.Add(asm);
        }

        public static void AddSearchAssembly(Type t)
        {
            searchAsms.Add(t.Assembly);
        }

        private static object CreateInstance(string instance)
        {
            // The type needs a public parameterless constructor.
            return Find(instance).GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
        }

        /// <summary>
        /// Replaces any converter already stored for t, including the built-in ones.
        /// </summary>
        public static void AddValueConverter(Type t, ValConverter converter)
        {
            HandleValues[t] = converter;
        }

        private static Dictionary<Type, ValConverter> HandleValues;
        /// <summary>
        /// Numbers are parsed with the invariant culture, so "1.5" reads the same whatever the
        /// machine's locale.
        /// </summary>
        static ControlBase()
        {
            HandleValues = new Dictionary<Type, ValConverter>();
            HandleValues[typeof(int)] = delegate(Type t, string val){return int.Parse(val, CultureInfo.InvariantCulture);};
            HandleValues[typeof(bool)] = delegate(Type t, string val){return bool.Parse(val);};
            HandleValues[typeof(double)] = delegate(Type t, string val){return double.Parse(val, CultureInfo.InvariantCulture);};
            HandleValues[typeof(string)] = delegate(Type t, string val){return val;};
            // Takes the first character only; "abc" gives 'a', and an empty string throws.
            HandleValues[typeof(char)] = delegate(Type t, string val){return val[0];};
            HandleValues[typeof(Color)] = delegate(Type t, string val){return Color.FromName(val);};
            HandleValues[typeof(Image)] = delegate(Type t, string val)
            {
                // Relative image paths are resolved against the directory of the assembly that
                // GetCallingAssembly returns.
                Uri path = new Uri(System.Reflection.Assembly.GetCallingAssembly().GetName().CodeBase);
                string p = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path.LocalPath), val);
                
                return new Bitmap(p);
            };
            HandleValues[typeof(double[])] = delegate(Type t, string val)
            {
                // A comma list such as "1,2.5,3" becomes {1, 2.5, 3}.
                string[] str = val.Split(',');
                double[] flts = new double[str.Length];
                for (int i = 0; i < str.Length; i++)
                    flts[i] = double.Parse(str[i], CultureInfo.InvariantCulture);
                return flts;
            };
            HandleValues[typeof(Font)] = delegate(Type t, string val)
            {
                string[] str = val.Split(',');
                // "Arial,10,Bold" gives a 10-point bold Arial; the style name is matched without
                // regard to case.
                if (str.Length != 3)
                    throw new GBXMLException("Fonts should be name,size,FontStyle");
                float size = float.Parse(str[1], CultureInfo.InvariantCulture);
                return new Font(str[0], size, (FontStyle)Enum.Parse(typeof(FontStyle), str[2], true));
            };
            // Only a property declared exactly as object uses this converter; it receives the raw
            // string.
            HandleValues[typeof(Object)] = delegate(Type t, string val)
            {
                return val;
            };
            // Lets Windows Forms types such as Button resolve from their namespace-qualified name.
            searchAsms.Add(typeof(Button).Assembly);
        }

        /// <summary>
        /// The name is looked up first as a public property and then as a public event. Unmatched
        /// names starting with xmlns are ignored, and any other unmatched name throws.
        /// </summary>
        internal static void SetProperty(object current, string name, string val, Control inst)
        {
            Type type = current.GetType();

            PropertyInfo prop = type.GetProperty(name);
            if (prop == null)
            {
                EventInfo evt = type.GetEvent(name);
                if (evt == null)
                {
                    if (name.StartsWith("xmlns"))
                        return;
                    else
                    throw new MissingFieldException(string.Format("Can't find property '{0}' of Class '{1}'", name, type.ToString()));
                }

                MethodInfo mi = null;
                
                // Walks up the base types because GetMethod does not return private methods
                // declared on a base class. Public, non-public, instance and static methods are
                // all accepted.
                for (Type it = inst.GetType(); it != null && mi == null; it = it.BaseType)
                    mi = it.GetMethod(val, BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Static);

                if (mi == null)
                    throw new GBXMLException("Can't Find EventHandler '{0}' in Class '{1}'", val, inst.GetType().Name);
                
                // The handler is bound to inst, so the method's signature must fit the event's
                // delegate type.
                Delegate d = Delegate.CreateDelegate(evt.EventHandlerType, inst, mi);
                evt.AddEventHandler(current, d);
                return;
            }
            Type ptype = prop.PropertyType.UnderlyingSystemType;
            object arg;
            // Enum values are matched by name without regard to case.
            if (ptype.IsEnum)
                arg = Enum.Parse(ptype, val, true);
            else 
            {
                ValConverter evh;
                // The lookup is by exact type, so a property typed as a subclass of Image does not
                // use the Image converter.
                if (HandleValues.TryGetValue(ptype, out evh))
                    arg = evh(ptype, val);
                else
                    throw new GBXMLException("Can not parse a '{0}' from '{1}'", ptype.ToString(), val);
            }
            // Only a public setter is used.
            prop.GetSetMethod().Invoke(current, new object[]{arg});
        }

        internal static void SetAttribute(object current, string name, string val, ControlInfo info, Control inst)
        {
            // "ControlInfo.Split" loses its 12-character prefix and sets Split on info instead of
            // on the control.
            if (name.StartsWith("ControlInfo."))
            {
                string nname = name.Substring(12);
                SetProperty(info, nname, val, inst);
            }
            else
                SetProperty(current, name, val, inst);
        }

		/// <summary>
		/// Attributes are applied in document order, so a later one overrides an earlier one;
		/// Margin="4" followed by TopMargin="0" leaves top at 0 and the others at 4.
		/// </summary>
		internal static void ReadAttributes(object current, XmlReader xreader, ControlInfo info, Control inst) 
		{
            while (xreader.MoveToNextAttribute())
            {
                SetAttribute(current, xreader.Name, xreader.Value, info, inst);
            }
		}
        /// <summary>
        /// Margins shrink the slot first; with x=0, w=100 and left/right margins of 5 the slot is
        /// X=5, W=90. Center with info.Width=40 then gives W=40 and X=(100-40)/2=30, computed from
        /// x and w.
        /// </summary>
        internal static void ArrangeChild(Control c, ControlInfo info, int x, int y, int w, int h)
        {
            Rectangle bounds = new Rectangle(x + info.LeftMargin, y + info.TopMargin, 
                                             w - (info.LeftMargin + info.RightMargin), 
                                             h - (info.TopMargin + info.BottomMargin));

            // An alignment value not handled by a case keeps the margin-shrunk slot on that axis.
            switch (info.VerticalAlignment)
            {
                case VerticalAlignment.Center:
                    bounds.Height = Math.Min(bounds.Height, info.Height);
                    bounds.Y = y + (h - bounds.Height) / 2;
                    break;
                // With y=0, h=100, top and bottom margins 5 and Height 30, the height is
                // min(90,30)=30 and Y=100-30=70.
                case VerticalAlignment.Bottom:
                    bounds.Height = Math.Min(bounds.Height, info.Height);
                    bounds.Y = y + h - bounds.Height;
                    break;
                // Top and Left keep the leading margin offset, unlike Center, which ignores
                // margins when it positions the control.
                case VerticalAlignment.Top:
                    bounds.Height = Math.Min(bounds.Height, info.Height);
                    bounds.Y = y + info.TopMargin;
                    break;
            }
            switch( info.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    bounds.Width = Math.Min(bounds.Width, info.Width);
                    bounds.X = x + (w - bounds.Width) / 2;
                    break;
                case HorizontalAlignment.Left:
                    bounds.Width = Math.Min(bounds.Width, info.Width);
                    bounds.X = x + info.LeftMargin;
                    break;
                // With x=0, w=100 and Width 40, X becomes 60.
                case HorizontalAlignment.Right:
                    bounds.Width = Math.Min(bounds.Width, info.Width);
                    bounds.X = x + w - bounds.Width;
                    break;
            }

            // Bounds are set with layout suspended, and ResumeLayout then runs any pending layout
            // once.
            c.SuspendLayout();
            c.Bounds = bounds;
            c.ResumeLayout();
        }

        /// <summary>
        /// Set on the first Dispose(bool) call, so later calls do nothing.
        /// </summary>
        protected bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The child dispose path runs only for explicit disposal; the finalizer passes false and
        /// reaches only the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(!disposed) 
            {
                if(disposing) 
                {
                    VisibleChanged = null;
                    // Children are removed from Controls first, then each registered child is
                    // disposed and the map emptied; event subscribers are dropped as well.
                    Controls.Clear();
                    foreach (Control c in controlMap.Keys)
                        c.Dispose();
                    controlMap.Clear();
                }
                disposed = true;
                base.Dispose(disposing);
            }
        }

        ~ControlBase()
        {
            Dispose(false);
        }
    }


    /// <summary>
    /// Layout data that a container stores for each child. It is filled from ControlInfo.*
    /// attributes and read by ArrangeChild and GetContainingSplit.
    /// </summary>
    public class ControlInfo
    {
		//
		// Summary:
		//     When controls are contained in a Split panel, this determines which split they're
        //       contained within
		// 
        public int Split
        {
            get { return split; }
            set { split = value; }
        }

        private int split;

		//
		// Summary:
		//     Vertical arrangement of control in containing Panel
		// 
        public VerticalAlignment VerticalAlignment 
        {
            get { return valign; }
            set { valign = value; }
        }
        private VerticalAlignment valign;

		//
		// Summary:
		//     Horizontal arrangement of control in containing Panel
		// 
        public HorizontalAlignment HorizontalAlignment
        {
            get { return halign; }
            set { halign = value; }
        }

        private HorizontalAlignment halign;

		//
		// Summary:
		//     The desired width. This will be limited by the width of the containing Panel
		// 
        public int Width 
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Width and Height start at -1 until set.
        /// </summary>
        private int width = -1;

		//
		// Summary:
		//     The desired height. This will be limited by the height of the containing Panel 
		// 
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        private int height = -1;

        private int top = -1;
		//
		// Summary:
		//     The top. This is just for compatibility - it does not affect layout at all.
		// 
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        private int left = -1;
		//
		// Summary:
		//     The left. This is just for compatibility - it does not affect layout at all.
		// 
        public int Left
        {
            get { return left; }
            set { left = value; }
        }


        /// <summary>
        /// Index order is top, left, bottom, right, matching the four margin properties below.
        /// </summary>
        private int[] margins = new int[4];
		//
		// Summary:
		//     The margin. This sets the same margin in all directions.
		// 
        public int Margin
        {
            set {
                for (int i=0;i<4;i++)
                    margins[i] = value;
            }
        }

		//
		// Summary:
		//     Gets or sets the margins
		// 
        public int[] Margins
        {
            // Returns a copy, so changing the returned array does not change these margins.
            get { return (int[])margins.Clone(); }
            set { if (value.Length != 4)
                        throw new GBXMLException ("Margins[] must contain four integers: (top,left,bottom,right");
                  // The incoming array is copied, so the caller's later edits do not reach this
                  // object.
                  margins = (int[])value.Clone();
            }
        }

		//
		// Summary:
		//     Gets or sets the top margin
		// 
        public int TopMargin
        {
            get { return margins[0]; }
            set { margins[0] = value; }
        }

		//
		// Summary:
		//     Gets or sets the left margin
		// 
        public int LeftMargin
        {
            get { return margins[1]; }
            set { margins[1] = value; }
        }

		//
		// Summary:
		//     Gets or sets the bottom margin
		// 
        public int BottomMargin
        {
            get { return margins[2]; }
            set { margins[2] = value; }
        }

		//
		// Summary:
		//     Gets or sets the right margin
		// 
        public int RightMargin
        {
            get { return margins[3]; }
            set { margins[3] = value; }
        }
    }
}
