using System;
using System.IO;
using System.Security.Cryptography;

namespace zendeNex
{
	public class SHA1Manager
	{
		private SHA1Manager()
		{
		}

		/// <summary>
		/// SHA-1 of the first theLength bytes of the file.
		/// </summary>
		public static byte[] SHA1ComputeHash(string thePath, int theLength)
		{
			byte[] data = new byte[theLength];
			using (FileStream fs = File.OpenRead(thePath))
			{
				int read = 0;
				// Read may return fewer bytes than requested, so the loop continues until full. A
				// shorter file throws rather than hashing zero padding, and bytes past theLength
				// are ignored.
				while (read < theLength)
				{
					int n = fs.Read(data, read, theLength - read);
					if (n <= 0)
						throw new IOException("File shorter than " + theLength + " bytes: " + thePath);
					read += n;
				}
			}
			using (SHA1 sha = SHA1.Create())
				return sha.ComputeHash(data);
		}
	}
}
