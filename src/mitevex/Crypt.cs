/*
 * Encrypts text with DES, using an 8-character ASCII key and IV held by the instance, and returns
 * the ciphertext as uppercase hex; decrypt turns such hex back into text. The public encrypt and
 * decrypt pass the stored key and IV to private overloads, and validateString compares a
 * decryption with the expected plaintext. Bad hex or a failed decryption yields null instead of
 * throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace mitevex {
public class Crypt {

	private String _Key;
	private String _IV;
	public Crypt() {
		_Key = "KEY_HERE";
		_IV = "IV__HERE";
	}
	public Crypt(String newKey, String newIV) {
		Key = newKey;
		IV = newIV;
	}
	public String Key {
		set {
			// DES needs exactly 8 key bytes, so any other length quietly reverts to the built-in
			// literal rather than throwing; the IV setter does the same.
			_Key = value.Length == 8 ? value : "KEY_HERE";
		}
	}
	public String IV {
		set {
			_IV = value.Length == 8 ? value : "IV__HERE";
		}
	}

	public String encrypt(String value) {
		return encrypt(value, _Key, _IV);
	}
	public String decrypt(String value) {
		return decrypt(value, _Key, _IV);
	}

	private String encrypt(String pToEncrypt, String sKey, String sIV) {
		StringBuilder ret = new StringBuilder();
		using (DESCryptoServiceProvider des = new DESCryptoServiceProvider()) {
			byte[] inputByteArray = Encoding.Default.GetBytes(pToEncrypt);
			des.Key = Encoding.ASCII.GetBytes(sKey);
			des.IV = Encoding.ASCII.GetBytes(sIV);
			using (MemoryStream ms = new MemoryStream()) {
				using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write)) {
					cs.Write(inputByteArray, 0, inputByteArray.Length);
					cs.FlushFinalBlock();
				}
				foreach (byte b in ms.ToArray()) {
					// Each ciphertext byte becomes two hex digits, e.g. 0x0A gives "0A", so the
					// output is twice the padded ciphertext length.
					ret.AppendFormat("{0:X2}", b);
				}
			}
		}
		return ret.ToString();
	}

	private String decrypt(String pToDecrypt, String sKey, String sIV) {
		using (DESCryptoServiceProvider des = new DESCryptoServiceProvider()) {
			// Pairs of hex digits are parsed back into bytes, so an odd trailing character is
			// ignored and a non-hex pair returns null.
			byte[] inputByteArray = new byte[pToDecrypt.Length / 2];
			for (int x = 0; x < pToDecrypt.Length / 2; x++) {
				try {
					int i = (Convert.ToInt32(pToDecrypt.Substring(x * 2, 2), 16));
					inputByteArray[x] = (byte)i;
				}
				catch (FormatException) {
					return null;
				}
			}
			des.Key = Encoding.ASCII.GetBytes(sKey);
			des.IV = Encoding.ASCII.GetBytes(sIV);
			using (MemoryStream ms = new MemoryStream()) {
				using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write)) {
					try {
						cs.Write(inputByteArray, 0, inputByteArray.Length);
						cs.FlushFinalBlock();
						return Encoding.Default.GetString(ms.ToArray());
					}
					catch (CryptographicException) {
						return null;
					}
				}
			}
		}
	}

	/// <summary>
	/// True only when EnString decrypts to exactly FoString; a failed decryption gives null, which
	/// never equals a string.
	/// </summary>
	public bool validateString(String EnString, String FoString) {
		return decrypt(EnString, _Key, _IV) == FoString.ToString() ? true : false;
	}
}
}
