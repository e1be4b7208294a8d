/*
 * A StringWriter over a caller-supplied StringBuilder that reports the given Encoding instead of
 * the base class's UTF-16.
 */
#region

using System.IO;
using System.Text;

#endregion

namespace OWN.Common
{
	public class StringWriterWithEncoding : StringWriter
	{
		private readonly Encoding m_Encoding;

		public StringWriterWithEncoding( StringBuilder sb, Encoding encoding )
			: base( sb )
		{
			this.m_Encoding = encoding;
		}

		public override Encoding Encoding
		{
			get { return this.m_Encoding; }
		}
	}
}
