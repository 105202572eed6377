/*
 * Signals names that already exist in a layer; UniqueNameLayer.AddMany throws it with every
 * clashing name listed.
 */
using System;

namespace Zalnetec.Library.Data.Layers {

  public class DuplicateLayerItemException : Exception {

    public DuplicateLayerItemException() : base() { }

    public DuplicateLayerItemException(string message) : base(message) { }

    public DuplicateLayerItemException(string message, Exception ex) : base(message, ex) { }
  }

}
