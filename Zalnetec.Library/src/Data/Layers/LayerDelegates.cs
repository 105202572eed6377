/*
 * Declares the layer event signatures. Handlers for added, removed and changed items receive the
 * sending ILayer; handlers for IsActive and property changes receive only the affected
 * LayerObjects.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zalnetec.Library.Data.Layers {
  public class LayerDelegates {
    public delegate void LayerItemsChangedEventHandler(ILayer sender);
    public delegate void LayerItemsAddedEventHandler(ILayer sender, IEnumerable<LayerObject> addedItems);
    public delegate void LayerItemsRemovedEventHandler(ILayer sender, IEnumerable<LayerObject> removedItems);

    public delegate void LayerItemsIsActiveChangedEventHandler(IEnumerable<LayerObject> objects);
    public delegate void LayerItemPropertyChangedEventHandler(LayerObject o, string propertyName);
  }
}
