using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace Esri.ArcGISRuntime
{
  /// <summary>
  /// Exception thrown by the ArcGIS Runtime API on DirectX Exceptions.
  /// </summary>
  [Serializable]
  public sealed class ArcGISDirectXException : Exception
  {
    /// <summary>
    /// Never returns normally; a caller that passes it as an error handler stops at the throw.
    /// </summary>
    internal static void HandleDxError(string errorMessage)
    {
      throw new ArcGISDirectXException(errorMessage);
    }

    private ArcGISDirectXException(string message) : base(message)
    {
    }

    /// <summary>
    /// Serialization constructor, needed because the type is marked Serializable.
    /// </summary>
    private ArcGISDirectXException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
