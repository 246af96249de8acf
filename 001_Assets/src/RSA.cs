using System.Security.Cryptography;
using System.Text;

/// <summary>
/// RSA key pairs with keys carried as DEObjectData, and "transferrable" data: a random RC4 secret encrypted with the receiver's public key
/// (OAEP) plus the payload encoded with that secret (RC4.EncodeWithChecksum), so payloads of any size fit.
/// </summary>
public static class RSA
{
	public static void GenerateKeyPair(int bits, out DEObjectData publicKeyData, out RSAParameters privateKey)
	{
		using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create()) {
			rsa.KeySize = bits;
			privateKey = rsa.ExportParameters(true);
		}
		publicKeyData = CreatePublicKeyData(privateKey);
	}

	public static DEObjectData CreatePublicKeyData(RSAParameters key)
	{
		DEObjectData data = new DEObjectData();
		data.SetBytes("Modulus", key.Modulus);
		data.SetBytes("Exponent", key.Exponent);
		return data;
	}

	public static DEObjectData CreatePrivateKeyData(RSAParameters key)
	{
		DEObjectData data = CreatePublicKeyData(key);
		data.SetBytes("D", key.D);
		data.SetBytes("P", key.P);
		data.SetBytes("Q", key.Q);
		data.SetBytes("DP", key.DP);
		data.SetBytes("DQ", key.DQ);
		data.SetBytes("InverseQ", key.InverseQ);
		return data;
	}

	// Reads public or private key data back into key parameters.
	public static RSAParameters Restore(DEObjectData data)
	{
		RSAParameters key = new RSAParameters();
		key.Modulus = data.GetBytes("Modulus");
		key.Exponent = data.GetBytes("Exponent");
		key.D = data.GetBytes("D");
		key.P = data.GetBytes("P");
		key.Q = data.GetBytes("Q");
		key.DP = data.GetBytes("DP");
		key.DQ = data.GetBytes("DQ");
		key.InverseQ = data.GetBytes("InverseQ");
		return key;
	}

	public static DEObjectData EncryptToTransferrableData(DEObjectData plain, DEObjectData publicKeyData)
	{
		string secret = RC4.CreateSecret(32);
		DEObjectData data = new DEObjectData();
		using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create()) {
			rsa.ImportParameters(Restore(publicKeyData));
			data.SetBytes("key", rsa.Encrypt(Encoding.UTF8.GetBytes(secret), RSAEncryptionPadding.OaepSHA1));
		}
		data.SetData("body", new RC4(secret).EncodeWithChecksum(plain));
		return data;
	}

	// Returns null when the data was not made for this key or was altered.
	public static DEObjectData DecryptFromTransferrableData(DEObjectData data, RSAParameters privateKey)
	{
		byte[] encryptedSecret = data.GetBytes("key");
		DEObjectData body = data.GetData("body");
		if (encryptedSecret == null || body == null)
			return null;
		string secret;
		try {
			using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create()) {
				rsa.ImportParameters(privateKey);
				secret = Encoding.UTF8.GetString(rsa.Decrypt(encryptedSecret, RSAEncryptionPadding.OaepSHA1));
			}
		} catch (CryptographicException) {
			return null;
		}
		string digest;
		return new RC4(secret).DecodeWithChecksum(body, out digest);
	}
}
