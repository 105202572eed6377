using System;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;

namespace Zennetia.UI
{
	/// <summary>
	/// Loads GUIs
	/// </summary>
	public class XmlLoader
	{
		/// <summary>
		/// Create/Load a Gel GUI from a GelBase XML Definition.
		/// </summary>
		/// <param name="xml"></param>
		/// <param name="context"></param>
		public static Control CreateLayout(string xml, Control context)
		{
			using (XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(xml)))
			{
				// Setting the resolver to null stops external entities or DTDs from being fetched
				// while parsing.
				reader.XmlResolver = null;
				Control layout = DoCreateLayout(reader, context);
				reader.Close();
				return layout;
			}
		}

		/// <summary>
		/// Create a Gel GUI from a file.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static Control CreateFromFile(string name, Control context)
		{
			// The file name is resolved relative to the folder of the assembly that called this
			// method, not the current working directory.
			Uri path = new Uri(Assembly.GetCallingAssembly().GetName().CodeBase);
			string fullName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path.LocalPath), name);

			// The stream is closed when the XmlTextReader is closed.
			System.IO.StreamReader streamReader = new System.IO.StreamReader(fullName);
			using(XmlTextReader reader = new XmlTextReader(streamReader))
			{
				reader.XmlResolver = null;
				Control layout = DoCreateLayout(reader, context);
				reader.Close();
				return layout;
			}
		}

		private static Control DoCreateLayout(XmlReader reader, Control context)
		{
			// Skips the declaration, comments and whitespace so that the root element is read.
			reader.MoveToContent();
			ControlBase parent = (ControlBase)ControlBase.ReadElement(null, reader, context, new ControlInfo());

			return parent;
		}
	}
}
