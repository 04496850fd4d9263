using System;
using System.IO;
using System.Security.Cryptography;

namespace CryptionTool
{
	public enum HashType
	{
		MD5, SHA1, SHA256, SHA384, SHA512, RIPEMD160
	}

	public class HashComputor
	{
		/// <summary>
		/// Compute a hash of a file in array of bytes
		/// </summary>
		/// <param name="hashType">Type of hash</param>
		/// <param name="con">Files contents</param>
		/// <returns>Computed hash value in array of bytes</returns>
		public byte[] GetHash (HashType hashType, byte[] con) 
		{
			try 
			{
				using (HashAlgorithm hasher = InitializeHasher (hashType))
				{
					return hasher.ComputeHash (con);
				}
			} 
			catch (Exception) 
			{
				return null;
			}
		}
        
		/// <summary>
		/// Compute a hash of a file in Base64 string
		/// </summary>
		/// <param name="hashType">Type of hash</param>
		/// <param name="con">Files contents</param>
		/// <returns>Computed hash value in Base64 string</returns>
		public string GetHash (HashType hashType, FileStream con) 
		{
			try 
			{
				using (HashAlgorithm hasher = InitializeHasher (hashType))
				{
					return Convert.ToBase64String (hasher.ComputeHash (con));
				}
			} 
			catch (Exception) 
			{
				return null;
			}
		}

		/// <summary>
		/// Compute a hash of a file in Base64 string
		/// </summary>
		/// <param name="hashType">Type of hash</param>
		/// <param name="filePath">Files path</param>
		/// <returns>Computed hash value in Base64 string</returns>
		public string GetHash (HashType hashType, string filePath) 
		{
			try 
			{
				using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) 
				{
					using (HashAlgorithm hasher = InitializeHasher (hashType))
					{
						return Convert.ToBase64String (hasher.ComputeHash (fs));
					}
				}
			} 
			catch (Exception) 
			{
				return null;
			}
		}
		
		/// <summary>
		/// Initialize a hasher
		/// </summary>
		/// <param name="hashType">Type of hasher</param>
		/// <returns>Initialized hasher</returns>
		private HashAlgorithm InitializeHasher (HashType hashType) 
		{
			HashAlgorithm hasher=null;
			switch (hashType) 
			{
				case HashType.SHA1:
					hasher = new SHA1CryptoServiceProvider();
					break;
				case HashType.SHA256:
					hasher = new SHA256Managed();
					break;
				case HashType.SHA384:
					hasher = new SHA384Managed();
					break;
				case HashType.SHA512:
					hasher = new SHA512Managed();
					break;
				case HashType.RIPEMD160:
					hasher = new RIPEMD160Managed();
					break;
				default:
					hasher = new MD5CryptoServiceProvider();
					break;
			}
			return hasher;
		}
	}
}
