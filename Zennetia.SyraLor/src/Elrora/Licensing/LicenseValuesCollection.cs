/*
 * Holds license name/value pairs and stores them as XML. Each value becomes a Value element with
 * key and value attributes under one Values element, and ReadXml rebuilds the pairs from such
 * elements. ToXmlString and LoadFromXml wrap that round trip in a string. Binary serialization
 * stores that same string under the "Collection" entry, and the serialization constructor loads it
 * back. When _license is set and its Version is below ExtendedLicense.SupportedLicenseVersion,
 * values are written without HTML encoding.
 */
namespace Elrora.Licensing
{
	using System;
	using System.Web;
	using System.Xml;
	using System.Runtime.Serialization;
	using System.Collections.Specialized;
	using System.Security.Permissions;

	[Serializable()]
	internal class LicenseValuesCollection : NameValueCollection, ISerializable
	{
		/// <summary>
		/// While null, values are HTML-encoded on write.
		/// </summary>
		internal ExtendedLicense _license = null;

		public LicenseValuesCollection() : base()
		{
			// Nothing special here
		}
	
		protected LicenseValuesCollection(SerializationInfo info, StreamingContext context) : base()
		{
			LoadFromXml(info.GetString("Collection"));
		}

		/// <summary>
		/// Once set, NameValueCollection rejects Add and Clear, so ReadXml or LoadFromXml then
		/// throw NotSupportedException.
		/// </summary>
		internal void MakeReadOnly()
		{
			IsReadOnly = true;
		}

		public XmlNode WriteXml(XmlNode parentNode)
		{
			if (parentNode == null)
			{
				throw new ArgumentNullException("parentNode");
			}

			// A document passed as the parent has no OwnerDocument, so it serves as its own node
			// factory.
			XmlDocument ownerDocument = parentNode as XmlDocument;
			if (ownerDocument == null)
			{
				ownerDocument = parentNode.OwnerDocument;
			}

			XmlNode valuesNode = ownerDocument.CreateElement("Values");
			parentNode.AppendChild(valuesNode);

			// Each value of a key gets its own element, so key "a" holding "x" and "y" writes two
			// Value elements; a null key is skipped.
			foreach (string key in Keys)
			{
				if (key != null)
				{
					string[] values = GetValues(key);

					// It is possible to set a key to a single nulled value, so
					// to be fully backwards compatible with previous implementations of
					// NameValueCollection, we must check for null GetValues()
					if (values != null)
					{
						foreach (string value in values)
						{

							XmlElement valueNode = ownerDocument.CreateElement("Value");

							XmlAttribute keyAttribute = ownerDocument.CreateAttribute("key");
							keyAttribute.Value = key;
							valueNode.Attributes.Append(keyAttribute);

							XmlAttribute valueAttribute = ownerDocument.CreateAttribute("value");
							if ((_license == null) || (_license.Version >= ExtendedLicense.SupportedLicenseVersion))
							{
								try
								{
									// For example "a<b" is stored as "a&lt;b", which ReadXml
									// decodes back.
									valueAttribute.Value = HttpUtility.HtmlEncode(value);
								}
								catch (HttpException)
								{
									valueAttribute.Value = value;
								}
							}
							else
							{
								valueAttribute.Value = value;
							}
							
							valueNode.Attributes.Append(valueAttribute);
							valuesNode.AppendChild(valueNode);
						}
					}
				}
			}

			return(valuesNode);
		}

		public void ReadXml(XmlNode node)
		{
			// Start from a clean slate
			Clear();

			// Clear has already run, so a null node yields an empty collection.
			if (node == null)
			{
				// I suppose it's possible to have a license w/o extended values
				return;
			}

			foreach (XmlNode valueNode in node.SelectNodes("Value"))
			{
				if (valueNode.Attributes["key"] != null)
				{
					if ((valueNode.Attributes["value"] != null) || (valueNode.InnerText != null))
					{
						string key = valueNode.Attributes["key"].Value;

						string value = null;
						if (valueNode.Attributes["value"] != null)
						{
							try
							{
								value = HttpUtility.HtmlDecode(valueNode.Attributes["value"].Value);
							}
							catch (HttpException)
							{
								value = valueNode.Attributes["value"].Value;
							}
						}
						else
						{
							// Without a value attribute, the element's inner XML is decoded
							// instead, so <Value key="k">text</Value> gives "text".
							try
							{
								value = HttpUtility.HtmlDecode(valueNode.InnerXml);
							}
							catch (HttpException)
							{
								value = valueNode.InnerXml;
							}
						}

						// Add appends, so repeated keys gather several values under one key.
						Add(key, value);
					}
				}
			}
		}

		public string ToXmlString()
		{
			XmlDocument document = new XmlDocument();
			document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
			WriteXml(document);
			return(document.OuterXml);
		}

		public void LoadFromXml(string xmlString)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external entities and DTDs are not fetched while parsing.
			document.XmlResolver = null;
			document.LoadXml(xmlString);
			ReadXml(document.DocumentElement);
		}

		[Obsolete("Declared only for serialization compatability, do not use.", true)]
		public void RejectLegacyValue(string value)
		{
			throw new NotSupportedException();
		}

		#region ISerializable Members

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			info.AddValue("Collection", ToXmlString());
		}

		#endregion
	}
}
