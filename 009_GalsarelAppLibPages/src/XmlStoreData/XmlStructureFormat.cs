/*
 * Offers XElement helpers that add a child element and return it, so nested elements can be built
 * in chained calls. Also offers a base class that writes a string into a memory stream and rewinds
 * it for reading.
 */
using System.Xml.Linq;
using System.IO;

namespace Galsarel.App.LibPages.XmlStoreData
{
	public static class XmlExtensions
	{
		public static XContainer AddElement( this XContainer container, string elementName)
		{
			var el = new XElement(elementName);
			container.Add(el);
			return el;
		}
		public static XContainer AddElementWithValue<T>(this XContainer container, string elementName, T elementValue)
		{
			var el = new XElement(elementName, elementValue);
			container.Add(el);
			return el;
		}
	}
	
	public abstract class ConverterBase
	{
		public System.IO.Stream GenerateStreamFromString(string s)
		{
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
	}
}
