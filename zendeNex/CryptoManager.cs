using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace zendeNex
{
	/// <summary>
	/// Encrypts and decrypts text with AES, keyed by AppGlobal.CryptoKey. The cipher text is
	/// Base64 of a random IV followed by the encrypted UTF-8 bytes.
	/// </summary>
	public class CryptoManager
	{
		private CryptoManager()
		{
		}

		public static string EncryptString(string plainText)
		{
			using (Aes aes = CreateCipher())
			{
				// A new IV on every call makes the same text encrypt differently each time. The IV
				// is stored unencrypted ahead of the cipher text.
				aes.GenerateIV();
				using (MemoryStream ms = new MemoryStream())
				{
					ms.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] data = Encoding.UTF8.GetBytes(plainText);
						cs.Write(data, 0, data.Length);
					}
					// This runs after the CryptoStream is disposed, which writes the final padded
					// block.
					return Convert.ToBase64String(ms.ToArray());
				}
			}
		}

		public static string DecryptString(string cipherText)
		{
			byte[] data = Convert.FromBase64String(cipherText);
			using (Aes aes = CreateCipher())
			{
				// BlockSize is 128 bits, so the IV is the first 16 bytes. Shorter input throws.
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		private static Aes CreateCipher()
		{
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create())
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(AppGlobal.CryptoKey));
			return aes;
		}
	}
}
