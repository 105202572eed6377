using System;
using System.Drawing;
using Zennetia.SyraLor.Indexes;
using Zennetia.SyraLor.ShapeUI.State;

namespace Zennetia.SyraLor.ShapeUI
{
  /// <summary>
  /// Base class for shapes shown on a shape layer
  /// </summary>
  public abstract class ShapeEntity : IRTreeItem
  {
    protected ShapeLayer m_layer;

    object m_tag;
    /// <summary>
    /// Starts with the shared stock black pen and gray brush.
    /// </summary>
    Pen m_outline = Pens.Black;
    Brush m_fill = Brushes.Gray;
    RTreeRect m_boundingBox;
    bool m_highlighted;

    /// <summary>
    /// Tag changed event
    /// </summary>
    public event EventHandler<EventArgs> TagChanged;

    /// <summary>
    /// Called when the outline changes
    /// </summary>
    public event EventHandler<EventArgs> OutlineChanged;

    /// <summary>
    /// Called when the fill changes
    /// </summary>
    public event EventHandler<EventArgs> FillChanged;

    /// <summary>
    /// Geometry changed
    /// </summary>
    public event EventHandler<EventArgs> GeometryChanged;

    /// <summary>
    /// Bounds changed
    /// </summary>
    public event EventHandler<EventArgs> BoundingBoxChanged;

    /// <summary>
    /// IsSelectedChanged event
    /// </summary>
    public event EventHandler<EventArgs> IsSelectedChanged;

    /// <summary>
    /// Is highlighted changed event
    /// </summary>
    public event EventHandler<EventArgs> IsHighlightedChanged;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="layer">Layer</param>
    public ShapeEntity(ShapeLayer layer)
    {
      m_layer = layer;
    }

    #region public properties

    /// <summary>
    /// Tag to attach arbitrary data
    /// </summary>
    public object Tag
    {
      get
      {
        return m_tag;
      }
      set
      {
        m_tag = value;
        // Raised on every set, even when the value is unchanged, and always with null event data.
        FireEvent<EventArgs>(TagChanged, null);
      }
    }

    /// <summary>
    /// Outline color
    /// </summary>
    public Pen Outline
    {
      get
      {
        return m_outline;
      }
      set
      {
        m_outline = value;
        // Raised on every set, even when the same pen is assigned again; null is stored without a
        // check.
        FireEvent<EventArgs>(OutlineChanged, null);
      }
    }

    /// <summary>
    /// Fill color and style
    /// </summary>
    public Brush Fill
    {
      get
      {
        return m_fill;
      }
      set
      {
        m_fill = value;
        // Raised on every set, even when the same brush is assigned again; null is stored without
        // a check.
        FireEvent<EventArgs>(FillChanged, null);
      }
    }

    /// <summary>
    /// Called when the shape changes
    /// </summary>
    /// <param name="oldBB">Old bounds</param>
    /// <param name="shapeChanged">Has the shape changed?</param>
    protected void ShapeChanged(RTreeRect oldBB, bool shapeChanged)
    {
      // GeometryChanged is raised before BoundingBoxChanged, so geometry handlers run first.
      FireEvent<EventArgs>(GeometryChanged, null);
      // GeometryChanged always fires, but BoundingBoxChanged only when shapeChanged is true and
      // the box is new or differs from oldBB; a null oldBB counts as a change. BoundingBox must
      // not be null here, or Equals throws.
      if (shapeChanged && (oldBB == null || !BoundingBox.Equals(oldBB)))
        FireEvent<EventArgs>(BoundingBoxChanged, null);
    }

    double m_priority;

    /// <summary>
    /// Priority for higher priority when display places.
    /// </summary>
    public double Priority
    {
      get
      {
        return m_priority;
      }
      set
      {
        // Setting the priority raises no event, so nothing is told of the change.
        m_priority = value;
      }
    }

    /// <summary>
    /// Gets or sets the bounding box
    /// </summary>
    public RTreeRect BoundingBox
    {
      get
      {
        return m_boundingBox;
      }
      set
      {
        // Assigning the box raises no event; subclasses report box changes through ShapeChanged
        // with the old box.
        m_boundingBox = value;
      }
    }

    /// <summary>
    /// Gets or sets whether this shape is selected
    /// </summary>
    public bool IsSelected
    {
      get
      {
        // Selection state lives only on the layer, so this shape is selected exactly when the
        // layer's single Selection points at it; selecting another shape deselects this one with
        // no write here.
        return m_layer.Selection == this;
      }
      set
      {
        // Writes only on a real change, so clearing an unselected shape never nulls out another
        // shape's selection on the same layer.
        if (IsSelected != value)
        {
          if (value)
          {
            m_layer.Selection = this;
          }
          else
          {
            m_layer.Selection = null;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets whether this shape is highlighted
    /// </summary>
    public bool IsHighlighted
    {
      get
      {
        return m_highlighted;
      }
      set
      {
        m_highlighted = value;
        // Raised on every set, even when the highlight state does not change.
        FireEvent<EventArgs>(IsHighlightedChanged, null);
      }
    }

    #endregion
    #region internal notifications

    /// <summary>
    /// IsSelectedChanged is raised here rather than in the IsSelected setter, so the notice comes
    /// from whoever changes the layer's Selection.
    /// </summary>
    internal void RaiseIsSelectedChanged()
    {
      FireEvent<EventArgs>(IsSelectedChanged, null);
    }

    #endregion
    #region protected helpers

    /// <summary>
    /// Fires the specified event
    /// </summary>
    /// <typeparam name="T">Type of EventArgs</typeparam>
    /// <param name="eventDel">Event to fire</param>
    /// <param name="e">Data to pass</param>
    protected void FireEvent<T>(EventHandler<T> eventDel, T e) where T : EventArgs
    {
      // Copying the delegate into a parameter means a handler removed on another thread after this
      // check cannot cause a null call.
      if (eventDel != null)
        eventDel(this, e);
    }

    #endregion
    #region abstract methods

    /// <summary>
    /// Validate the shape
    /// </summary>
    /// <returns>True on success</returns>
    public abstract bool ValidateShape();

    /// <summary>
    /// Render this shape
    /// </summary>
    /// <param name="graphics">Graphics object to draw to</param>
    /// <param name="rc">Render context</param>
    public abstract void Render(Graphics graphics, RenderContext rc);

    /// <summary>
    /// Area of shape
    /// </summary>
    /// <returns>Area of enclosed shape</returns>
    public abstract double GetArea();

    /// <summary>
    /// Called when the shape is being edited (ie: points are being placed, etc)
    /// </summary>
    /// <returns>New state to place map in during editing</returns>
    public abstract IState BeginEditing();

    /// <summary>
    /// Does this point hit this shape?
    /// </summary>
    /// <param name="loc">Location to test</param>
    /// <returns>True if location hits this shape</returns>
    public abstract bool HitTest(LatLon loc);

    #endregion
  }

  /// <summary>
  /// Event data for ShapeEntity
  /// </summary>
  public class ShapeEntityEventArgs : EventArgs
  {
    ShapeEntity m_entity;
    /// <summary>
    /// Constructor
    /// </summary>
    public ShapeEntityEventArgs()
    {
    }

    /// <summary>
    /// Shape Entity
    /// </summary>
    public ShapeEntity Entity
    {
      get
      {
        return m_entity;
      }
      set
      {
        m_entity = value;
      }
    }
  }

}
