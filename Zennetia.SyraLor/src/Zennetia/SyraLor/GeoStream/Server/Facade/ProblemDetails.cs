using System;
using System.Net;

namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
  public class ProblemDetails
  {
    /// <summary>
    /// Status is stored as its numeric HTTP code. Instance becomes a URN of the form
    /// urn:quavivan:error:abc when instance is "abc".
    /// </summary>
    public ProblemDetails(String title, HttpStatusCode status, String detail, String instance, String errorType = "error")
    {
      Title = title;
      Status = (Int32)status;
      Detail = detail;
      Instance = String.Format("urn:quavivan:{0}:{1}", errorType, instance);
    }
    public string Title { get; set; }
    public int Status { get; set; }
    public string Detail { get; set; }
    public string Instance { get; set; }
  }
}
