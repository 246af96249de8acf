using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// One direction of a session's encrypted traffic. Each message gets a fresh random nonce; its RC4 key is SHA-256(secret + nonce)
/// (first 768 keystream bytes dropped) and an HMAC-SHA256 over nonce + ciphertext, keyed with the secret, lets the receiver refuse tampered data.
/// </summary>
public class RC4
{
	const int nonceLength = 16;
	const int keystreamDrop = 768;
	const string secretChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	readonly byte[] secret;

	public RC4(string secret)
	{
		this.secret = Encoding.UTF8.GetBytes(secret);
	}

	public static string CreateSecret(int length)
	{
		byte[] random = RandomBytes(length);
		char[] chars = new char[length];
		for (int i = 0; i < length; i++)
			chars[i] = secretChars[random[i] % secretChars.Length];
		return new string(chars);
	}

	public DEObjectData EncodeWithChecksum(DEObjectData plain)
	{
		byte[] nonce = RandomBytes(nonceLength);
		byte[] data = plain.ToBytes();
		Crypt(nonce, data);

		DEObjectData encoded = new DEObjectData();
		encoded.SetBytes("nonce", nonce);
		encoded.SetBytes("data", data);
		encoded.SetBytes("checksum", Checksum(nonce, data));
		return encoded;
	}

	// Returns null when the data was not encoded with this secret or was altered on the way.
	public DEObjectData DecodeWithChecksum(DEObjectData encoded, out string digest)
	{
		digest = null;
		byte[] nonce = encoded.GetBytes("nonce");
		byte[] data = encoded.GetBytes("data");
		byte[] checksum = encoded.GetBytes("checksum");
		if (nonce == null || data == null || checksum == null)
			return null;

		byte[] expected = Checksum(nonce, data);
		if (!CryptographicOperations.FixedTimeEquals(expected, checksum))
			return null;
		digest = BitConverter.ToString(expected).Replace("-", "");

		byte[] plain = (byte[])data.Clone();
		Crypt(nonce, plain);
		return DEObjectData.FromBytes(plain);
	}

	static byte[] RandomBytes(int count)
	{
		byte[] bytes = new byte[count];
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			rng.GetBytes(bytes);
		return bytes;
	}

	byte[] Checksum(byte[] nonce, byte[] data)
	{
		using (HMACSHA256 hmac = new HMACSHA256(secret))
			return hmac.ComputeHash(Concat(nonce, data));
	}

	// RC4 keystream XORed over data in place.
	void Crypt(byte[] nonce, byte[] data)
	{
		byte[] key;
		using (SHA256 sha = SHA256.Create())
			key = sha.ComputeHash(Concat(secret, nonce));

		byte[] s = new byte[256];
		for (int i = 0; i < 256; i++)
			s[i] = (byte)i;
		for (int i = 0, j = 0; i < 256; i++) {
			j = (j + s[i] + key[i % key.Length]) & 255;
			byte t = s[i]; s[i] = s[j]; s[j] = t;
		}

		for (int n = -keystreamDrop, x = 0, y = 0; n < data.Length; n++) {
			x = (x + 1) & 255;
			y = (y + s[x]) & 255;
			byte t = s[x]; s[x] = s[y]; s[y] = t;
			if (n >= 0)
				data[n] ^= s[(s[x] + s[y]) & 255];
		}
	}

	static byte[] Concat(byte[] a, byte[] b)
	{
		byte[] result = new byte[a.Length + b.Length];
		Buffer.BlockCopy(a, 0, result, 0, a.Length);
		Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
		return result;
	}
}
