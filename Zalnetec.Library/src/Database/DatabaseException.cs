/*
 * Exception for database failures whose ToString shows the message, the inner exception's message
 * if there is one, and the method that threw (TargetSite), instead of the default stack trace.
 */
using System;
using System.Runtime.Serialization;
namespace Zalnetec.Library.Database
{
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
        /// <summary>
        /// Lets a [Serializable] exception be rebuilt from serialized data.
        /// </summary>
        protected DatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public override string ToString()
        {
            if (this.InnerException != null)
            	return String.Format("{0}:\n{1}\nDatenbank-Abfrage:\n{2}", this.Message, this.InnerException.Message, this.TargetSite.ToString());
			else
				return String.Format("{0}:\nDatenbank-Abfrage:\n{1}", this.Message, this.TargetSite.ToString());
        }
    }
}
