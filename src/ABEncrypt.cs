/*
 * Encrypts and decrypts byte arrays and strings with Rijndael at its default sizes (256-bit key,
 * 128-bit block), deriving key and IV from a password with PBKDF2 (Rfc2898DeriveBytes), a fixed
 * salt and 1000 iterations. Because key and IV depend only on password and salt, the same password
 * always gives the same key and IV. The string variants convert UTF-16 text to bytes and wrap
 * ciphertext in Base64. Failures are logged as warnings and returned as null.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

/*
AES暗号化クラス.

・暗号化鍵は、パスフレーズを設定 -> ソルトを加えて、SHA1でハッシュ値を取得する方法をとっている.

鍵サイズは、256bit = 32Byte.
ブロックサイズは、128bit = 16Byte.
 */
public class ABEncrypt
{
	public const string CONTENTS_PASSWORD = "CONTENTS_PASSWORD_PLACEHOLDER";		// コンテンツのバイナリ変換時に使うパスワード.

	private const string SALT_STRING = "暗号化用salt(8バイト以上)";

	private static void generateKeyFromPassword( string password, int keySize, out byte[] key, int blockSize, out byte[] iv )
	{
		var salt = Encoding.UTF8.GetBytes( SALT_STRING );
		var rfc = new Rfc2898DeriveBytes( password, salt );
		rfc.IterationCount = 1000;

		// Key and IV are read one after the other from a single derivation stream, so the key
		// takes the first 32 bytes and the IV the next 16; changing this order or the sizes makes
		// existing ciphertext undecryptable.
		key = rfc.GetBytes( keySize / 8 );
		iv = rfc.GetBytes( blockSize / 8 );
	}

	// 暗号.
	public static byte[] Encrypt( byte[] src_bytes, string password = CONTENTS_PASSWORD )
	{
		if( src_bytes == null )
		{
			return null;
		}

		var rijndael = new RijndaelManaged();	// SymmetricAlgorithm.CreateでもRijndaelManaged生成はOK.

		byte[] key, iv;
		generateKeyFromPassword( password, rijndael.KeySize, out key, rijndael.BlockSize, out iv );
		rijndael.Key = key;
		rijndael.IV = iv;

		var encryptor = rijndael.CreateEncryptor();
		byte[] ret_bytes = null;
		try
		{
			// The provider's default padding rounds the output up to a multiple of 16 bytes, e.g.
			// 20 input bytes give 32.
			ret_bytes = encryptor.TransformFinalBlock( src_bytes, 0, src_bytes.Length );		
		}
		catch( Exception e )
		{
			Debug.LogWarning( "ABEncrypt/Encrypt/Exception=[" + e.ToString() + "]" );
		}

		encryptor.Dispose();

		if( ret_bytes == null )
		{
			return null;
		}

		return ret_bytes;
	}
	
	// 文字列を暗号化.
	public static string EncryptString( string src_str, string password = CONTENTS_PASSWORD )
	{
		// まず、BytesにUnicodeでいれる.
		byte[] src_bytes = null;
		try
		{
			src_bytes = Encoding.Unicode.GetBytes( src_str );
		}
		catch( Exception e )
		{
			Debug.LogWarning( "ABEncrypt/EncryptString/Exception=[" + e.ToString() + "]" );
			return null;
		}

		// 暗号化.
		byte[] ret_bytes = Encrypt( src_bytes, password );

		// Base64化
		return System.Convert.ToBase64String( ret_bytes );
	}
	
	// 復号.
	public static byte[] Decrypt( byte[] src_bytes, string password = CONTENTS_PASSWORD )
	{
		if( src_bytes == null )
		{
			return null;
		}

		var rijndael = new RijndaelManaged();	// SymmetricAlgorithm.CreateでもRijndaelManaged生成はOK.

		byte[] key, iv;
		generateKeyFromPassword( password, rijndael.KeySize, out key, rijndael.BlockSize, out iv );
		rijndael.Key = key;
		rijndael.IV = iv;

		var decryptor = rijndael.CreateDecryptor();
		byte[] ret_bytes = null;
		try
		{
			// A wrong password or damaged data usually fails at padding removal here, which is
			// logged and turned into null.
			ret_bytes = decryptor.TransformFinalBlock( src_bytes, 0, src_bytes.Length );		
		}
		catch( Exception e )
		{
			Debug.LogWarning( "ABEncrypt/DecryptString/Exception=[" + e.ToString() + "]" );
		}

		decryptor.Dispose();

		if( ret_bytes == null )
		{
			return null;
		}

		return ret_bytes;	
	}

	// 文字列を復号.
	public static string DecryptString( string src_str, string password = CONTENTS_PASSWORD )
	{
		// まず、Base64を戻す.
		byte[] src_bytes = null;
		try
		{
			src_bytes = System.Convert.FromBase64String( src_str );
		}
		catch( Exception e )
		{
			Debug.LogWarning( "ABEncrypt/DecryptString/Exception=[" + e.ToString() + "]" );
			return null;
		}

		// 復号.
		byte[] ret_bytes = Decrypt( src_bytes, password );
		if( ret_bytes == null )
		{
			return null;
		}

		// Unicode化したものを元に戻す.
		return Encoding.Unicode.GetString( ret_bytes );
	}
}
