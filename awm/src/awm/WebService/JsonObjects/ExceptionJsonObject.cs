/*
 * Error body of the web service: a message and a trace text.
 */
namespace zalnetec.awm.WebService.JsonObjects
{
    public class ExceptionJsonObject
    {
        public string Message { get; set; }
        public string Trace { get; set; }
    }
}
