using System;
using Zalnetec.Library.Data;
using System.Xml.Serialization;
using System.Drawing;
using Zalnetec.Library.Visuals.Extensions;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Describes how one kind of point is drawn: either as an icon, or as a filled circle of the
    /// given size and colour.
    /// </summary>
    public class PointBaseRenderConfiguration : PropertyChangedNotifier
    {
        PointBaseType type;
        int size = 4;
        /// <summary>
        /// Color.Empty is transparent, so an instance made with the empty constructor draws nothing
        /// visible until a colour is set.
        /// </summary>
        Color color = Color.Empty;
        SolidBrush brush;
        Image icon;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointBaseRenderConfiguration"/> class.
        /// </summary>
        public PointBaseRenderConfiguration()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointBaseRenderConfiguration"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="size">The size.</param>
        /// <param name="color">The color.</param>
        public PointBaseRenderConfiguration(PointBaseType type, int size, Color color)
        {
            Type = type;
            Size = size;
            Color = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointBaseRenderConfiguration"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="icon">The icon.</param>
        public PointBaseRenderConfiguration(PointBaseType type, Image icon)
        {
            // The icon constructor leaves the size at 4 and the colour empty. Render uses the icon
            // while one is set.
            Type = type;
            Icon = icon;
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public PointBaseType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public SolidBrush Brush
        {
            get
            {
                // The brush is created on first use only when Color has never been assigned.
                // Setting Color always replaces the brush.
                if (brush == null)
                {
                    brush = new SolidBrush(Color);
                }

                return brush;
            }
        }

        /// <summary>
        /// Gets or sets the icon. This value will not be serialized, because icon properties will not be supported for values stored by the developer configuration.
        /// </summary>
        /// <value>The icon.</value>        
        [XmlIgnore()]
        public Image Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        [XmlIgnore()]
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                // A new brush is made on every change, so the old brush is not reused. The Brush
                // getter then returns a brush that matches the colour.
                brush = new SolidBrush(color);

                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Gets or sets the color name.
        /// </summary>
        /// <value>The color name.</value>
        public string ColorName
        {
            get
            {
                return color.Name;
            }
            set
            {
                // Goes through the Color setter so that the brush and the "Color" notice stay in
                // step with the name.
                Color = value.ToColor();
                OnPropertyChanged("ColorName");
            }
        }

        /// <summary>
        /// Renders the specified point to a graphics object.
        /// </summary>
        /// <param name="x">The X.</param>
        /// <param name="y">The Y.</param>
        /// <param name="g">The G.</param>
        public void Render(int x, int y, Graphics g)
        {
            if(Icon != null)
            {
                // Centres the icon on (x, y). For example, a 16×16 icon at (100, 50) is drawn from
                // (92, 42).
                g.DrawImage(Icon, (float)(x - (Icon.Width / 2.0)), (float)(y - (Icon.Height / 2.0)), (float)Icon.Width, (float)Icon.Height);
            }
            else
            {
                // Centres the circle on (x, y). For example, size 4 at (100, 50) fills a 4×4 box
                // from (98, 48).
                g.FillEllipse(Brush, (float)(x - (Size / 2.0)), (float)(y - (Size / 2.0)), Size, Size);
            }
        }

	}
}
