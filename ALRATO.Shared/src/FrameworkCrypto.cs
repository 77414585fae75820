/*
 * Symmetric encryption helpers. The Encrypt and Decrypt overloads run Rijndael with a given key
 * and IV or with the built-in ones; strings are UTF-8 encoded and Base64 wrapped. EncryptMessage
 * and DecryptMessage instead derive a TripleDES key from a password and stream the bytes through a
 * CryptoStream. Data encrypted by one pair can be decrypted only by the matching pair with the
 * same key material.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ALRATO.Shared {
	/// <summary>
	/// 加解密算法类
	/// </summary>
	public class FrameworkCrypto {
		/// <summary>
		/// Shared by every overload that takes no key; 32 bytes select a 256-bit Rijndael key, and
		/// the 16-byte IV matches the 128-bit block.
		/// </summary>
		private static readonly byte[] DefaultKey
			= new byte[32];

		private static readonly byte[] DefaultIV
			= new byte[16];

		/// <summary>
		/// 加密字符串
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		public static string Encrypt(string password) {
			return Encrypt(password, DefaultKey, DefaultIV);
		}

		/// <summary>
		/// 解密字符串
		/// </summary>
		/// <param name="encoded"></param>
		/// <returns></returns>
		public static string Decrypt(string encoded) {
			return Decrypt(encoded, DefaultKey, DefaultIV);
		}

		/// <summary>
		/// 加密字节数组
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		public static byte[] Encrypt(byte[] password) {
			return Encrypt(password, DefaultKey, DefaultIV);
		}

		/// <summary>
		/// 解密字节数组
		/// </summary>
		/// <param name="encoded"></param>
		/// <returns></returns>
		public static byte[] Decrypt(byte[] encoded) {
			return Decrypt(encoded, DefaultKey, DefaultIV);
		}

		/// <summary>
		/// 加密字符串(输入字符串，密钥，向量)
		/// </summary>
		/// <param name="text"></param>
		/// <param name="key"></param>
		/// <param name="iv"></param>
		/// <returns></returns>
		public static string Encrypt(string text, byte[] key, byte[] iv) {
			if(text == null) {
				return null;
			}

			// Example: "abc" gives 3 UTF-8 bytes, which are padded to one 16-byte block and shown
			// as a 24-character Base64 string.
			return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text), key, iv));
		}

		/// <summary>
		/// 加密字节数组(输入，密钥，向量)
		/// </summary>
		/// <param name="Input"></param>
		/// <param name="key"></param>
		/// <param name="iv"></param>
		/// <returns></returns>
		public static byte[] Encrypt(byte[] Input, byte[] key, byte[] iv) {
			// Empty input is returned unchanged, without a padding block, so decrypting it later
			// takes the same early return.
			if(Input == null || Input.Length == 0) {
				return Input;
			}

			// The default Rijndael settings apply: CBC mode, PKCS7 padding and a 128-bit block.
			RijndaelManaged myRijndael = new RijndaelManaged { Key = key, IV = iv };
			ICryptoTransform encryptor = myRijndael.CreateEncryptor();
			return encryptor.TransformFinalBlock(Input, 0, Input.Length);
		}

		/// <summary>
		/// 解密字符串(输入字符串，密钥，向量)
		/// </summary>
		/// <param name="text"></param>
		/// <param name="key"></param>
		/// <param name="iv"></param>
		/// <returns></returns>
		public static string Decrypt(string text, byte[] key, byte[] iv) {
			if(string.IsNullOrEmpty(text)) {
				return string.Empty;
			}

			// Malformed Base64, a wrong key or bad padding all end in the catch and give an empty
			// string, the same result as empty input.
			try {
				return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(text), key, iv));
			}
			catch(Exception) {
				return "";
			}
		}

		/// <summary>
		/// 解密字节数组(输入，密钥，向量)
		/// </summary>
		/// <param name="Input"></param>
		/// <param name="key"></param>
		/// <param name="iv"></param>
		/// <returns></returns>
		public static byte[] Decrypt(byte[] Input, byte[] key, byte[] iv) {
			if(Input == null || Input.Length == 0) {
				return Input;
			}

			RijndaelManaged myRijndael = new RijndaelManaged { Key = key, IV = iv };
			ICryptoTransform encryptor = myRijndael.CreateDecryptor();
			return encryptor.TransformFinalBlock(Input, 0, Input.Length);
		}

		/// <summary>
		/// 3重加密
		/// </summary>
		/// <param name="plainBytes">要加密的字符串</param>
		/// <param name="password">密钥</param>
		/// <returns></returns>
		public static byte[] EncryptMessage(byte[] plainBytes, string password) {
			TripleDESCryptoServiceProvider alg = new TripleDESCryptoServiceProvider();
			alg.IV = new byte[8];
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[0]);
			// CryptDeriveKey hashes the password with MD5 into 128 bits, a 16-byte key that
			// TripleDES accepts; with an empty salt, the same password always gives the same key.
			alg.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
			// Twice the input length is only the starting capacity, and the stream grows if
			// needed.
			MemoryStream msOut = new MemoryStream((plainBytes.Length * 2));
			CryptoStream cryptStream = new CryptoStream(msOut, alg.CreateEncryptor(), CryptoStreamMode.Write);
			cryptStream.Write(plainBytes, 0, plainBytes.Length);
			// FlushFinalBlock writes the last padded block; without it the end of the ciphertext
			// would be missing from msOut.
			cryptStream.FlushFinalBlock();
			byte[] outBuf = new byte[msOut.Length];
			// The result is copied out before Close, because closing the CryptoStream also closes
			// msOut.
			msOut.Position = 0;
			msOut.Read(outBuf, 0, (int)msOut.Length);
			cryptStream.Close();
			return outBuf;
		}

		/// <summary>
		/// 3重解密
		/// </summary>
		/// <param name="encryptedBytes">要解密的字符串</param>
		/// <param name="password">密钥</param>
		/// <returns></returns>
		public static byte[] DecryptMessage(byte[] encryptedBytes, string password) {
			TripleDESCryptoServiceProvider alg = new TripleDESCryptoServiceProvider();
			alg.IV = new byte[8];
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, new byte[0]);
			alg.Key = pdb.CryptDeriveKey("RC2", "MD5", 128, new byte[8]);
			// Plaintext is never longer than its ciphertext, so the input length is enough
			// capacity; a wrong password or corrupt data can make FlushFinalBlock throw on bad
			// padding.
			MemoryStream msOut = new MemoryStream(encryptedBytes.Length);
			CryptoStream cryptStream = new CryptoStream(msOut, alg.CreateDecryptor(), CryptoStreamMode.Write);
			cryptStream.Write(encryptedBytes, 0, encryptedBytes.Length);
			cryptStream.FlushFinalBlock();
			byte[] outBuf = new byte[msOut.Length];
			msOut.Position = 0;
			msOut.Read(outBuf, 0, (int)msOut.Length);
			cryptStream.Close();
			return outBuf;
		}
	}
}
