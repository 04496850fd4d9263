/*
 * Makes random encryption keys for the key input form from RNGCryptoServiceProvider. kind 0, used
 * for the key of this encryption, gives letters and digits only, so the key is easy to pass on to
 * the recipient; kind 1, used for the next key that is stored for later, also mixes in symbols.
 * Two calls in a row never return the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CryptionTool
{
	public class PasswordCreator
	{
		private const string ALPHANUMERIC = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		private const string SYMBOLS = "!#$&*+-=?@_";

		private static readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
		private static string lastPassword;

		/// <summary>
		/// A key of length characters: kind 1 from letters, digits and symbols, any other kind from
		/// letters and digits.
		/// </summary>
		public static string GetPassword(int length, int kind)
		{
			string chars = kind == 1 ? ALPHANUMERIC + SYMBOLS : ALPHANUMERIC;
			// Bytes at or above limit are skipped so that every character is equally likely.
			int limit = 256 - 256 % chars.Length;
			byte[] buffer = new byte[1];
			lock (rng)
			{
				string password;
				do
				{
					StringBuilder sb = new StringBuilder();
					while (sb.Length < length)
					{
						rng.GetBytes(buffer);
						if (buffer[0] < limit)
						{
							sb.Append(chars[buffer[0] % chars.Length]);
						}
					}
					password = sb.ToString();
				} while (length > 0 && password == lastPassword);
				lastPassword = password;
				return password;
			}
		}
	}
}
