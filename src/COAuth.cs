/*
 * Builds a URL-encoded hex HMAC-SHA256 signature of a query string. The text loses its '?'
 * characters and is form-encoded before signing. The key is the static encode key plus an optional
 * guid, also form-encoded.
 */
using UnityEngine;
using System.Text;

/**
 * OAuth
 * ワンタイムトークン送信用のHash値を生成するのに使う
 */
public class COAuth {

	public static string mHashHmacEncodeKey = "YOUR_HMAC_ENCODE_KEY";
	private static string signWithHMAC256(byte[] dataToSign, byte[] keyBody)
	{
		System.Security.Cryptography.HMACSHA256 hmac;
		hmac = new System.Security.Cryptography.HMACSHA256(keyBody);
		byte[] signBytes = hmac.ComputeHash(dataToSign);
		string signed = string.Empty;
		foreach(byte b in signBytes)
		{
			// "{0,0:x2}" writes each byte as two lowercase hex digits, so the 32 hash bytes become
			// 64 characters.
			signed += string.Format("{0,0:x2}",b);  
		}
		return signed;
	}
	
	/// <summary>
	/// Keeps only ASCII digits and letters, turns a space into '+', and writes every other byte as
	/// uppercase %XX. For example, "a b-" becomes "a+b%2D".
	/// </summary>
	private static string urlEncode(string str, System.Text.Encoding enc)
	{
		StringBuilder builder = new StringBuilder();
		byte[] strArray = enc.GetBytes(str);
		foreach (byte s in strArray)
		{
			if (s == 0x20)
			{
				builder.Append('+');
			}
			else if (
				(s >= 0x30 && s <= 0x39) ||//0~9
				(s >= 0x41 && s <= 0x5a) ||//A～Z
				(s >= 0x61 && s <= 0x7a))//a～z
			{
				builder.Append((char)s);
			}
			else
			{
				builder.Append("%" + s.ToString("X2"));
			}
		}
		return builder.ToString();
	}
	
	public static string CreateHashCode(string str, string guid = null)
	{

		//URLEncode(URLエンコード)　→ hmac_sha256(returnがbyte型のSignature名で出力)
		string encodedText = urlEncode(str.Replace("?",string.Empty), System.Text.Encoding.UTF8);
		// Puts '-', '_' and '.' back after urlEncode escaped them, so the signed text has them
		// literal.
		encodedText = encodedText.Replace("%2D", "-");
		encodedText = encodedText.Replace("%5F", "_");
		encodedText = encodedText.Replace("%2E", ".");
		string encodeKey = mHashHmacEncodeKey;
		if(!string.IsNullOrEmpty(guid))
		{
			encodeKey += guid;
		}
		
		// Hash key
		string hashKey = urlEncode(encodeKey, System.Text.Encoding.UTF8);
		
		byte[] dataToSign = System.Text.Encoding.UTF8.GetBytes(encodedText);
		byte[] keyBody = System.Text.Encoding.UTF8.GetBytes(hashKey);
		
		string signData = signWithHMAC256(dataToSign, keyBody);
		// Lowercase hex digits are all alphanumeric, so this pass returns the signature unchanged.
		signData = urlEncode(signData, System.Text.Encoding.UTF8);
		return signData;
	}
}
