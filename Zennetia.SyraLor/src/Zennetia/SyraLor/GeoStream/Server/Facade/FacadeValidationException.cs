/*
 * Gathers per-parameter validation errors to report as a single exception. A new instance defaults
 * to a 400 status and a generic title with an empty error list, so callers can add errors and
 * throw only when IsEmpty is false.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zennetia.SyraLor.GeoStream.Server.Facade
{
  public class FacadeValidationException : Exception
  {
    public FacadeValidationException()
    {
      Type = null;
      Title = "Request validation error";
      Status = HttpStatusCode.BadRequest;
      ValidationErrors = new List<ValidationError>();
    }

    public String Type { get; set; }
    public String Title { get; set; }
    public HttpStatusCode Status { get; set; }
    public List<ValidationError> ValidationErrors { get; set; }

    public void AddError(String parameterName, String error)
    {
      ValidationErrors.Add(new ValidationError { Name = parameterName, Description = error });
    }

    public bool IsEmpty()
    {
      return ValidationErrors.Count == 0;
    }
  }
}
