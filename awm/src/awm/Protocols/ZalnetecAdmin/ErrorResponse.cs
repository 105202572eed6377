/*
 * Plain data holder carrying a single message text for an error response.
 */
namespace zalnetec.awm.Protocols.ZalnetecAdmin
{
    public class ErrorResponse
    {
        public string Message { get; set; }
    }
}
