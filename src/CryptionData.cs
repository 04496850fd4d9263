/*
 * Derives a key and IV from a password through PasswordDeriveBytes and a fixed salt, then encrypts
 * or decrypts with the chosen symmetric algorithm in CBC mode. The byte methods write the data
 * through a CryptoStream into a MemoryStream. The text methods wrap them, converting with
 * Encoding.Default and Base64. Every failure inside these methods comes back as null, not as an
 * exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptionTool
{
	/// <summary>
	/// 暗号情報
	/// </summary>
	public class CryptionData
	{
		public enum ServiceProviderEnum
		{
			Rijndael,
			TripleDES,
			RC2,
			DES
		}

		private byte[] mKey;
		private byte[] mIV;
		private SymmetricAlgorithm mCryptoService;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="serviceProvider">暗号化アルゴリズム</param>
		/// <param name="pwd">暗号キー</param>
		public CryptionData(ServiceProviderEnum  serviceProvider, string pwd)
		{
			// The salt is fixed, so the same password and algorithm give the same key and IV on
			// every run. The IV is taken from the same derivation stream right after the key
			// bytes.
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(pwd,
				new byte[] { 0x53, 0x61, 0x6c, 0x74, 0x50, 0x6c, 0x61, 
							0x63, 0x65, 0x68, 0x6f, 0x6c, 0x64});
			
			switch(serviceProvider)
			{
				case ServiceProviderEnum.Rijndael:
					this.mCryptoService = new RijndaelManaged();
					// A 32-byte key and 16-byte IV give Rijndael a 256-bit key with a 128-bit
					// block.
					this.mKey = pdb.GetBytes(32);
					this.mIV = pdb.GetBytes(16);
					break;
				case ServiceProviderEnum.TripleDES:
					this.mCryptoService = new TripleDESCryptoServiceProvider();
					this.mKey = pdb.GetBytes(24);
					this.mIV = pdb.GetBytes(8);
					break;
				case ServiceProviderEnum.RC2:
					this.mCryptoService = new RC2CryptoServiceProvider();
					this.mKey = pdb.GetBytes(16);
					this.mIV = pdb.GetBytes(8);
					break;
				case ServiceProviderEnum.DES:
					this.mCryptoService = new DESCryptoServiceProvider();
					this.mKey = pdb.GetBytes(8);
					this.mIV = pdb.GetBytes(8);
					break;
			}

			// The enum value must be one of the four cases; any other value leaves mCryptoService
			// null and this line throws.
			this.mCryptoService.Mode = CipherMode.CBC;
		}

		/// <summary>
		///  バイト配列を暗号化//
		/// </summary>
		/// <param name="plainByte"> 暗号化対象の文字列 </param>
		/// <returns> 暗号化された文字列 </returns>
		public byte[] EncryptByteArray(byte[] plainByte)
		{
			MemoryStream stream = null;
			CryptoStream encStream = null;

			try
			{
				// Key and IV are set again on each call, so every call starts from the same state
				// regardless of earlier calls.
				this.mCryptoService.Key = this.mKey;
				this.mCryptoService.IV = this.mIV;

				// 暗号化の操作を実行するためのオブジェクトを獲得//
				ICryptoTransform enc = this.mCryptoService.CreateEncryptor();

				// 変換ストリームを初期化//
				stream = new MemoryStream();
				encStream = new CryptoStream(stream, enc, CryptoStreamMode.Write);

				// 指定された配列の暗号化//
				encStream.Write(plainByte, 0, plainByte.Length);
				// FlushFinalBlock writes the padded last block. With the default PKCS7 padding, 5
				// input bytes under Rijndael become 16 output bytes, and 16 input bytes become 32.
				encStream.FlushFinalBlock();

				// 暗号化された文字列を返却//
				return stream.ToArray();
			}
			catch (Exception){
				// Any error returns null, including a null input array, whose Length throws.
				return null;
			}
			finally {

				// Errors from closing are swallowed, so they cannot replace the value already
				// being returned.
				try{

					stream.Close();
					encStream.Close();

				} catch (Exception) {
				}
			}

		}

		/// <summary>
		/// バイト配列を復号化
		/// </summary>
		/// <param name="cryptoByte"> 復号化対象の文字列 </param>
		/// <returns> 復号化された文字列 </returns>
		public byte[] DecryptByteArray(byte[] cryptoByte)
		{
			CryptoStream decStream = null;
			MemoryStream stream = null;

			try
			{
				this.mCryptoService.Key = this.mKey;
				this.mCryptoService.IV = this.mIV;

				ICryptoTransform dec = this.mCryptoService.CreateDecryptor();

				stream = new MemoryStream();
				decStream = new CryptoStream(stream, dec, CryptoStreamMode.Write);

				decStream.Write(cryptoByte, 0, cryptoByte.Length);
				// This is where the padding is checked and removed; a wrong password or damaged
				// data usually fails here, and the method then returns null.
				decStream.FlushFinalBlock();

				return stream.ToArray();
			}
			catch (Exception){
				return null;
			}
			finally {

				try{

					decStream.Close();
					stream.Close();
					
				} catch (Exception) {
				}
			}

		}

		/// <summary>
		/// 文字列を暗号化
		/// </summary>
		/// <param name="plainText"> 暗号化対象の文字列 </param>
		/// <returns> 暗号化された文字列 </returns>
		public string EncryptText(string plainText)
		{
			try
			{
				// 文字列を変換//
				byte[] convByte = Encoding.Default.GetBytes(plainText);

				byte[] convResult = EncryptByteArray(convByte);

				// Base64 turns the cipher bytes into text; 16 cipher bytes become 24 characters.
				return Convert.ToBase64String(convResult, 0, convResult.Length);
			}
			catch (Exception){
				return null;
			}
		}

		/// <summary>
		/// 文字列を復号化
		/// </summary>
		/// <param name="cryptoText">復号化対象の文字列</param>
		/// <returns> 復号化された文字列 </returns>
		public string DecryptText(string cryptoText)
		{
			try
			{
				// Malformed Base64 throws a FormatException here, which is caught and returned as
				// null.
				byte[] convByte = Convert.FromBase64String(cryptoText);

				byte[] convResult = DecryptByteArray(convByte);

				// Decoding must use the same Encoding.Default as EncryptText. That is the system
				// code page, so text encrypted under a different default code page may come back
				// altered.
				return Encoding.Default.GetString(convResult, 0, convResult.Length);
			}
			catch (Exception){
				return null;
			}
		}

	}
}
