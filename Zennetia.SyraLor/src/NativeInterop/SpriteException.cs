/*
 * Exception for sprite loading that carries an HTTP status code; SpriteSheetBuilder throws it with
 * BadRequest for a malformed sprite name and NotFound for a missing file.
 */
namespace NativeInterop
{
    internal class SpriteException : System.Exception
    {
        private System.Net.HttpStatusCode _statusCode;

        public SpriteException(string message, System.Net.HttpStatusCode statusCode) :
            base(message)
        {
            StatusCode = statusCode;
        }

        public System.Net.HttpStatusCode StatusCode
        {
            get { return _statusCode; }
            private set { _statusCode = value; }
        }
    }
}
