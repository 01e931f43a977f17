/*
 * Encrypts and decrypts strings with DES and carries the ciphertext as Base64 text so it fits in
 * an XML element. Both public methods turn the caller's key into UTF-8 bytes and fit them with
 * KeyCorrect to the provider's key and IV lengths. They then hand the configured provider to
 * EncryptProcess or DecryptProcess. WriteEncodeTextToXml builds on EncryptString for serializers
 * writing a protected value.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Mivolix.Mail
{
	/// <summary>
	/// パスワード等の暗号化キーを生成するときに使います。
	/// </summary>
	internal static class KeyUtility
	{
		/// <summary>
		/// 文字列を暗号化します。
		/// </summary>
		/// <param name="decryptedText">暗号化される文字列。</param>
		/// <param name="key">暗号化キー。</param>
		/// <returns>暗号化された文字列。</returns>
		public static string EncryptString(string decryptedText, string key)
		{
			byte[] input = Encoding.UTF8.GetBytes(decryptedText);
			using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
			{
				byte[] keyBytes = Encoding.UTF8.GetBytes(key);
				// Key and IV are both derived from the same key bytes, each fitted to the length
				// the provider reports.
				provider.Key = KeyCorrect(keyBytes, provider.Key.Length);
				provider.IV = KeyCorrect(keyBytes, provider.IV.Length);
				try
				{
					return EncryptProcess(input, provider);
				}
				catch (ArgumentException)
				{
					// An ArgumentException is rethrown as CryptographicException, which is the one
					// type WriteEncodeTextToXml catches.
					throw new CryptographicException();
				}
			}
		}

		/// <summary>
		/// 暗号化処理
		/// </summary>
		/// <param name="input">暗号化する文字列</param>
		/// <param name="provider">暗号化プロバイダ</param>
		/// <returns>暗号化された文字列</returns>
		private static string EncryptProcess(byte[] input, DESCryptoServiceProvider provider)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (ICryptoTransform encryptor = provider.CreateEncryptor())
				{
					using (CryptoStream cryptStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						cryptStream.Write(input, 0, input.Length);
						// FlushFinalBlock writes the padded last block. With the default PKCS7
						// padding, a 5-byte input becomes one 8-byte block, which Base64 turns
						// into 12 characters.
						cryptStream.FlushFinalBlock();
					}
					// This read happens after the CryptoStream is disposed, which also closes
					// memoryStream. ToArray still returns the bytes of a closed MemoryStream.
					byte[] buffer = memoryStream.ToArray();
					return Convert.ToBase64String(buffer);
				}
			}
		}

		/// <summary>
		/// 暗号化された文字列を復号します。
		/// </summary>
		/// <param name="encryptedText">暗号化された文字列。</param>
		/// <param name="key">暗号化キー。</param>
		/// <returns>元の文字列。</returns>
		public static string DecryptString(string encryptedText, string key)
		{
			using (DESCryptoServiceProvider provider = new DESCryptoServiceProvider())
			{
				try
				{
					byte[] keyBytes = Encoding.UTF8.GetBytes(key);
					provider.Key = KeyCorrect(keyBytes, provider.Key.Length);
					provider.IV = KeyCorrect(keyBytes, provider.IV.Length);

					// Malformed Base64 raises FormatException, which the ArgumentException catch
					// does not convert.
					byte[] input = Convert.FromBase64String(encryptedText);
					using (MemoryStream memoryStream = new MemoryStream(input))
					{
						return DecryptProcess(provider, memoryStream);
					}
				}
				catch (ArgumentException)
				{
					throw new CryptographicException();
				}
			}
		}

		/// <summary>
		/// 復号化処理
		/// </summary>
		/// <param name="provider">暗号化プロバイダ</param>
		/// <param name="memoryStream">入力された文字列</param>
		/// <returns>暗号化されていない文字列</returns>
		private static string DecryptProcess(DESCryptoServiceProvider provider, MemoryStream memoryStream)
		{
			using (ICryptoTransform decryptor = provider.CreateDecryptor())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
				{
					using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
					{
						// ReadToEnd pulls every block through the decryptor, which strips the
						// padding, and decodes the result as UTF-8 to mirror EncryptString.
						return reader.ReadToEnd();
					}
				}
			}
		}

		/// <summary>
		/// 暗号化キーのサイズを補正します。
		/// </summary>
		/// <param name="keyBytes">キー情報。</param>
		/// <param name="size">暗号化キーのサイズ。</param>
		/// <returns>補正された暗号化キー。</returns>
		private static byte[] KeyCorrect(byte[] keyBytes, int size)
		{
			byte[] key = new byte[size];
			// A key no longer than size is copied to the front and the remaining bytes stay zero;
			// for example, a 3-byte key fills key[0..2] of 8. A longer key is XOR-folded
			// round-robin: with 10 bytes, bytes 0..7 land in key[0..7], and bytes 8 and 9 are
			// XORed into key[0] and key[1].
			if (keyBytes.Length <= size)
			{
				for (int i = 0; i < keyBytes.Length; i++)
				{
					key[i] = keyBytes[i];
				}
			}
			else
			{
				int id = 0;
				for (int i = 0; i < keyBytes.Length; i++)
				{
					key[id++] ^= keyBytes[i];
					if (id >= key.Length)
					{
						id = 0;
					}
				}
			}

			return key;
		}

		/// <summary>
		/// 暗号化された文字列を書き込みます。
		/// </summary>
		/// <param name="writer">書き込みに使うxmlライター。</param>
		/// <param name="elementName">要素名。</param>
		/// <param name="text">暗号化される文字列。</param>
		/// <param name="key">暗号化キー。</param>
		public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string key)
		{
			// Empty text is written as an empty element without encryption.
			if (text.Length == 0)
			{
				writer.WriteElementString(elementName, text);
				return;
			}

			try
			{
				string encodedText = EncryptString(text, key);
				writer.WriteElementString(elementName, encodedText);
			}
			catch (CryptographicException)
			{
				writer.WriteElementString(elementName, text);
			}
		}
	}
}
