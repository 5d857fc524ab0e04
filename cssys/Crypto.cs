/*
 * Derives keys with HMAC-SHA256, encrypts and decrypts with AES in CBC mode, and gzip-compresses
 * byte arrays in memory or to and from files through SFiles. Decryption and gzip failures come
 * back as null instead of exceptions, and the file helpers pass on a null or false from either the
 * file step or the gzip step.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace cssys
{
	public static class Crypto
	{
		/// <summary>HMAC-SHA256 of the UTF-8 keyString with the UTF-8 seed as the key.</summary>
		public static byte[] HmacSha256(string seed, string keyString)
		{
			return HMACSHA256.HashData(Encoding.UTF8.GetBytes(seed), Encoding.UTF8.GetBytes(keyString));
		}

		/// <summary>AES-CBC with PKCS7 padding.</summary>
		public class AesCrypto
		{
			public AesCrypto(byte[] key)
			{
				Key = key;
			}

			public byte[] Key { get; set; }
			/// <summary>
			/// The constructor does not set IV, so it must hold 16 bytes (one AES block) before
			/// Encrypt or Decrypt is called, and decryption needs the IV used for encryption.
			/// </summary>
			public byte[] IV { get; set; }

			public byte[] Encrypt(byte[] data)
			{
				using var aes = Aes.Create();
				aes.Key = Key;
				return aes.EncryptCbc(data, IV);
			}

			/// <summary>The plain data, or null when the key or the data is wrong.</summary>
			public byte[] Decrypt(byte[] data)
			{
				try {
					using var aes = Aes.Create();
					// A key that is not 16, 24 or 32 bytes long also throws CryptographicException
					// here, so it too ends in null.
					aes.Key = Key;
					return aes.DecryptCbc(data, IV);
				} catch (CryptographicException) {
					return null;
				}
			}
		}
	}

	public static class SZip
	{
		public static byte[] GZipCompress(byte[] data)
		{
			try {
				var output = new MemoryStream();
				// Disposing the gzip stream writes its last block and closes output, and ToArray
				// still works on a closed MemoryStream.
				using (var gzip = new GZipStream(output, CompressionMode.Compress))
					gzip.Write(data, 0, data.Length);
				return output.ToArray();
			} catch (Exception) {
				return null;
			}
		}

		public static byte[] GZipDecompress(byte[] data)
		{
			try {
				using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
				var output = new MemoryStream();
				gzip.CopyTo(output);
				return output.ToArray();
			} catch (Exception) {
				return null;
			}
		}

		public static byte[] GZipCompressFromFile(string path)
		{
			var data = SFiles.ReadBinaryFile(path);
			return data == null ? null : GZipCompress(data);
		}

		public static bool GZipDecompressToFile(byte[] data, string path)
		{
			var raw = GZipDecompress(data);
			return raw != null && SFiles.WriteBinaryFile(path, raw);
		}
	}
}
