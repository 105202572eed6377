/*
 * Exception thrown from XmlService's schema validation callback, carrying the validator's message.
 */
using System;

namespace Zalnetec.Library.Xml;

public class XmlValidationException : Exception
{
	public XmlValidationException(string message)
		: base(message)
	{}
}
