using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zalnetec.Library.Xml;

/// <summary>
/// Statische Schnittstelle zum Schreiben und Lesen von
/// Objektdaten in Xml-Dateien.
/// </summary>
/// 
public static class XmlService
{
	/// <summary>
	/// Schreibt ein Objekt als XML-Datei.
	/// </summary>
	/// 
	/// <param name="obj">Quellobjekt</param>
	/// <param name="filename">Xml-Ausgabedatei</param>
	public static void Write(object obj, string filename)
	{
		// false overwrites an existing file. Encoding.Default depends on the platform, so Read
		// needs a matching encoding.
		using (StreamWriter sw = new StreamWriter(filename, false, Encoding.Default))
		{
			XmlSerializer xmlSerial = new XmlSerializer(obj.GetType());
			xmlSerial.Serialize( sw, obj );
		}
	}

	/// <summary>
	/// Erzeugt eine XML-Definition auf Basis eines Objekts.
	/// </summary>
	/// 
	/// <param name="obj">Quellobjekt</param>
	/// 
	/// <returns>XML-String</returns>
	public static string Write(object obj)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			XmlSerializer serializer = new XmlSerializer(obj.GetType());
			serializer.Serialize(stream, obj);

            // Serialize leaves the position at the end; without the rewind ReadToEnd would return
            // an empty string.
            using(StreamReader reader = new StreamReader(stream))
            {
                // Stream an den Anfang setzen
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
		}
	}

	/// <summary>
	/// Paket einlesen und gegen das Datenmodell validieren.
	/// </summary>
	/// <param name="filename"></param>
	/// <param name="type"></param>
	/// <param name="encoding"></param>
	/// <returns></returns>
	public static object Read(string filename, Type type, Encoding encoding = null)
	{
		// A null encoding falls back to Encoding.Default, the same encoding Write(object, string)
		// uses.
		if(encoding == null)
		{
			encoding = Encoding.Default;
		}

		using(StreamReader sr = new StreamReader(filename, encoding))
		{
			using (XmlTextReader reader = new XmlTextReader(sr))
			{
				// With no resolver, external DTDs and entities referenced in the file are not
				// fetched.
				reader.XmlResolver = null;
				XmlSerializer serializer = new XmlSerializer(type);
				object obj = serializer.Deserialize(reader);
				reader.Close();

				return obj;
			}
		}
	}

	/// <summary>
	/// Paket einlesen und gegen das Datenmodell validieren.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="text"></param>
	/// <returns></returns>
	public static object Read(Type type, string text)
	{
		using (MemoryStream stream = new MemoryStream())
		{
            // The text is handed over as UTF-8 bytes; a null text throws here.
            byte[] content = System.Text.Encoding.UTF8.GetBytes(text);
            stream.Write(content, 0, content.Length);
            stream.Seek( 0, SeekOrigin.Begin );

			XmlSerializer serializer = new XmlSerializer(type);
			return serializer.Deserialize(stream);
		}
	}

	/// <summary>
	/// Throws XmlValidationException at the first schema error or warning, so a normal return means
	/// the file passed.
	/// </summary>
	public static void Validate(string xmlFile, string schemaFile)
	{
		XmlSchemaSet schemaSet = new XmlSchemaSet();
		schemaSet.Add( null, schemaFile );

		XmlReaderSettings settings = new XmlReaderSettings();
		settings.ValidationType = ValidationType.Schema;
		settings.Schemas = schemaSet;
		// Warnings are reported too, and the callback turns them into exceptions as well.
		settings.ValidationFlags = settings.ValidationFlags | XmlSchemaValidationFlags.ReportValidationWarnings;
		settings.ValidationEventHandler += new ValidationEventHandler( ValidationCallBack );

		// Validation happens only as nodes are read, so the loop drains the whole document.
		using (XmlReader r = XmlReader.Create(xmlFile, settings))
		{
			while (r.Read());
			r.Close();
		}
	}

	/// <summary>
	/// Throws for every event regardless of severity, ending validation at the first problem.
	/// </summary>
	private static void ValidationCallBack( object sender, ValidationEventArgs args )
	{
		throw new XmlValidationException( args.Exception.Message );
	}
}
