using System;
using System.IO;
using System.Text;
using System.Xml;

namespace zendeNex
{
	/// <summary>
	/// The serializer the project calls, with the overloads it uses; the framework's
	/// System.Xml.Serialization.XmlSerializer does the work.
	/// </summary>
	public class XmlSerializer
	{
		private System.Xml.Serialization.XmlSerializer _serializer;

		public XmlSerializer(Type type) : this(type, null)
		{
		}

		public XmlSerializer(Type type, Type[] extraTypes)
		{
			// A null or empty extraTypes uses the single-type constructor.
			if (extraTypes == null || extraTypes.Length == 0)
				_serializer = new System.Xml.Serialization.XmlSerializer(type);
			else
				_serializer = new System.Xml.Serialization.XmlSerializer(type, extraTypes);
		}

		public void Serialize(Stream stream, object o, Encoding encoding, bool writeXmlHeader)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = encoding;
			settings.OmitXmlDeclaration = !writeXmlHeader;
			// Disposing the writer flushes it into the stream. CloseOutput is left false, so the
			// caller's stream stays open.
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
				_serializer.Serialize(writer, o);
		}

		public void Serialize(XmlTextWriter xmlTextWriter, object o)
		{
			_serializer.Serialize(xmlTextWriter, o);
		}

		public void Serialize(TextWriter textWriter, object o)
		{
			_serializer.Serialize(textWriter, o);
		}

		public object Deserialize(XmlTextReader xmlTextReader, Type type, Type[] extraTypes)
		{
			if (extraTypes == null || extraTypes.Length == 0)
				return _serializer.Deserialize(xmlTextReader);
			// With extra types, a new framework serializer for type is built on every call, rather
			// than reusing the one from the constructor.
			return new System.Xml.Serialization.XmlSerializer(type, extraTypes).Deserialize(xmlTextReader);
		}
	}
}
