using System;
using System.IO;
using System.Net;
using System.Text;

using zendeNex.Properties;

namespace zendeNex
{
	/// <summary>
	/// POSTs a serialized sc message as multipart/form-data: a part named "xml" holds the message;
	/// for a fileTransferChunk request a second part, named by chunkName, holds chunkLength bytes
	/// of filename from offset.
	/// </summary>
	public class XmlRequestSender : IRequestSender
	{
		public HttpWebResponse SendHttpMessage(sc theMessage, string theUrl)
		{
			// The null is cast to choose the header overload; an uncast null would match both the
			// string and header overloads ambiguously.
			return SendHttpMessage(theMessage, theUrl, (WebHeaderCollection)null);
		}

		public HttpWebResponse SendHttpMessage(sc theMessage, string theUrl, string theCookies)
		{
			WebHeaderCollection headers = new WebHeaderCollection();
			// A null or empty cookie string adds no Cookie header.
			if (!AppGlobal.IsNullOrEmpty(theCookies))
				headers.Add("Cookie", theCookies);
			return SendHttpMessage(theMessage, theUrl, headers);
		}

		public HttpWebResponse SendHttpMessage(sc theMessage, string theUrl, WebHeaderCollection theHeaders)
		{
			// The GUID makes it unlikely that the boundary text occurs in the XML or the file
			// bytes.
			string boundary = "----zendeNex" + AppGUID.NewGuid().ToString("N");
			fileTransferChunkType chunk = theMessage.Request as fileTransferChunkType;

			StringBuilder head = new StringBuilder();
			head.Append("--" + boundary + "\r\n");
			head.Append("Content-Disposition: form-data; name=\"xml\"\r\n");
			head.Append("Content-Type: text/xml; charset=utf-8\r\n\r\n");
			head.Append(SerializeHelper.Serialize(theMessage));
			head.Append("\r\n");
			if (chunk != null)
			{
				head.Append("--" + boundary + "\r\n");
				head.Append("Content-Disposition: form-data; name=\"" + chunk.chunkName + "\"; filename=\"" + Path.GetFileName(chunk.filename) + "\"\r\n");
				head.Append("Content-Type: application/octet-stream\r\n");
				head.Append("Content-Length: " + chunk.chunkLength + "\r\n\r\n");
			}
			// Lengths are counted in UTF-8 bytes; any non-ASCII text in the XML or the filename
			// makes this larger than the character count.
			byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
			// The leading CRLF closes the file part only; the xml part already ended with one.
			byte[] tailBytes = Encoding.UTF8.GetBytes((chunk != null ? "\r\n" : "") + "--" + boundary + "--\r\n");

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(theUrl);
			request.Method = "POST";
			request.UserAgent = BuildConfig.HTTPUserAgentPrefix;
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			if (theHeaders != null)
				request.Headers.Add(theHeaders);
			// This must equal the bytes written exactly: for example, a 300-byte head, a 1000-byte
			// chunk and a 60-byte tail give 1360.
			request.ContentLength = headBytes.Length + (chunk != null ? chunk.chunkLength : 0) + tailBytes.Length;

			using (Stream reqStream = request.GetRequestStream())
			{
				reqStream.Write(headBytes, 0, headBytes.Length);
				if (chunk != null)
					WriteChunk(reqStream, chunk.filename, long.Parse(chunk.offset), chunk.chunkLength);
				reqStream.Write(tailBytes, 0, tailBytes.Length);
			}

			return (HttpWebResponse)request.GetResponse();
		}

		private static void WriteChunk(Stream theStream, string theFilename, long theOffset, int theLength)
		{
			// Reads are capped at UploadChunkSizeInBytes each and repeat until theLength bytes are
			// copied.
			byte[] buffer = new byte[AppGlobal.UploadChunkSizeInBytes];
			using (FileStream fs = File.OpenRead(theFilename))
			{
				fs.Seek(theOffset, SeekOrigin.Begin);
				int left = theLength;
				while (left > 0)
				{
					int read = fs.Read(buffer, 0, Math.Min(buffer.Length, left));
					// The file ending early throws, since the promised ContentLength can no longer
					// be met.
					if (read <= 0)
						throw new IOException("Unexpected end of '" + theFilename + "'");
					theStream.Write(buffer, 0, read);
					left -= read;
				}
			}
		}
	}
}
