/*
 * Carries a license error whose text is looked up by key through MessageResources for the assembly
 * defining the exception's runtime type, optionally formatted with arguments. Message returns that
 * looked-up text instead of the base message, and DetailedMessage is a separate text the caller
 * sets.
 */
namespace Elrora.Licensing
{
	using System;
	using System.Text;
	using System.Runtime.Serialization;
	using NativeInterop;
	
	[Serializable()]
	internal class ExtendedLicenseException : ApplicationException
	{
		private string _detailedMessage;
		private string _message;

		public ExtendedLicenseException():base()
		{
		}

		public ExtendedLicenseException(string messageKey)
		{
			_message = MessageResources.GetInstance(this.GetType().Assembly).GetString(messageKey);
		}

		public ExtendedLicenseException(string messageKey, params object[] ar)
		{
			_message = MessageResources.GetInstance(this.GetType().Assembly).GetString(messageKey, ar);
		}

		/// <summary>
		/// Passes a null message to the base so only the inner exception is kept there; the text
		/// reported by Message is the looked-up one.
		/// </summary>
		public ExtendedLicenseException(string messageKey, Exception ex) : base(null, ex)
		{
			_message = MessageResources.GetInstance(this.GetType().Assembly).GetString(messageKey, new object[0]);
		}

		public ExtendedLicenseException(string messageKey, Exception ex, params object[] ar) : base(null, ex)
		{
			_message = MessageResources.GetInstance(this.GetType().Assembly).GetString(messageKey, ar);
		}

		protected ExtendedLicenseException(SerializationInfo info, StreamingContext context):base(info, context)
		{
		}

		public override string Message
		{
			get
			{
				return _message;
			}
		}

		[Obsolete("Deprecated, use Message instead.")]
		public string FriendlyMessage
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
			}
		}

		public string DetailedMessage
		{
			get
			{
				return _detailedMessage;
			}
			set
			{
				_detailedMessage = value;
			}
		}
	}
}
