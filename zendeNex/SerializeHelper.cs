/*
 * Wraps XmlSerializer in static overloads that turn objects into XML and back. The Serialize
 * overloads fill in defaults and pass down to the stream form: no extra types, a UTF-8 encoding
 * without byte order mark, and the XML header written. Each call builds a new serializer for the
 * object's runtime type or the requested type, and readers created here get a null XmlResolver
 * before deserializing.
 */
namespace zendeNex
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;

	public sealed class SerializeHelper
	{
		/// <summary>
		/// Private constructor: every member is static.
		/// </summary>
		private SerializeHelper() {}
		 
		public static string Serialize
		(object obj)
		{
			return Serialize(obj, new Type[0]);
		}
		
		public static string Serialize
		(object obj, Type[] extraTypes)
		{
			return Serialize(obj, extraTypes, true);
		}
		
		public static string Serialize
		(object obj, Type[] extraTypes, bool writeXmlHeader)
		{
			Encoding encoding = new UTF8Encoding(false);
			return Serialize(obj, extraTypes, encoding, writeXmlHeader);
		}
		
		public static string Serialize
		(object obj, Type[] extraTypes, Encoding encoding)
		{
			return Serialize(obj, extraTypes, encoding, true);
		}

		public static string Serialize
		(object obj, Type[] extraTypes, Encoding encoding, bool writeXmlHeader)
		{
			// The object is written into memory and the bytes are decoded with the same encoding,
			// so the string matches what the stream received.
			MemoryStream stream = new MemoryStream(1024);
			Serialize(obj, extraTypes, encoding, stream, writeXmlHeader);
			byte[] buffer = stream.ToArray();
			stream.Close();
			return encoding.GetString(buffer, 0, buffer.Length);
		}

		public static void Serialize
		(object obj, Type[] extraTypes, Encoding encoding, Stream stream)
		{
			Serialize(obj, extraTypes, encoding, stream, true);
		}

		public static void Serialize
		(object obj, Type[] extraTypes, Encoding encoding, Stream stream, bool writeXmlHeader)
		{
			XmlSerializer serializer;

			// The serializer is built from the object's runtime type and the extra types that
			// its members may hold.
			serializer = new XmlSerializer(obj.GetType(), extraTypes);
			serializer.Serialize(stream, obj, encoding, writeXmlHeader);
		}

		public static void Serialize
		(object obj, XmlTextWriter xmlTextWriter)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(obj.GetType());
			serializer.Serialize(xmlTextWriter, obj);
		}

		public static void Serialize
		(object obj, Type[] extraTypes, XmlTextWriter xmlTextWriter)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(obj.GetType(), extraTypes);
			serializer.Serialize(xmlTextWriter, obj);
		}
		
		/// <summary>
		/// Here the string is a file name or URI read by XmlTextReader, unlike the three-argument
		/// string overload, which takes XML text. An IOException while opening or reading returns
		/// null, and the reader is closed either way.
		/// </summary>
		public static object Deserialize
		(string file, Type type)
		{
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(file);
				reader.XmlResolver = null;
				return Deserialize(reader, type);
			}
			catch(IOException)
			{
				return null;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Uses the caller's reader as given; its resolver setting is not changed here.
		/// </summary>
		public static object Deserialize
		(XmlTextReader xmlTextReader, Type type)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(type);
			return serializer.Deserialize(xmlTextReader, type, new Type[0]);
		}

		public static object Deserialize
		(Stream xmlStream, Type type, Type[] extraTypes)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(type);
			// The reader built here is not closed, so the stream is left open for the caller.
			XmlTextReader reader = new XmlTextReader(xmlStream);
			reader.XmlResolver = null;
			return serializer.Deserialize(reader, type, extraTypes);
		}

		public static object Deserialize
		(XmlTextReader xmlTextReader, Type type, Type[] extraTypes)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(type);
			return serializer.Deserialize(xmlTextReader, type, extraTypes);
		}
		
		/// <summary>
		/// data is XML text, read through a StringReader.
		/// </summary>
		public static object Deserialize
		(string data, Type type, Type[] extraTypes)
		{
			XmlSerializer serializer;

			serializer = new XmlSerializer(type);
			StringReader stringReader = new StringReader(data);
			XmlTextReader reader = new XmlTextReader(stringReader);
			reader.XmlResolver = null;
			return serializer.Deserialize(reader, type, extraTypes);
		}
	}
}
