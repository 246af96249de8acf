using System.Security.Cryptography;
using Priralin;
using Xunit;

public class ServicesTests {
	static DEObjectData Sample() {
		DEObjectData inner = new DEObjectData();
		inner.SetString("objectTypeId", "wall");
		// The negative coordinate checks that the sign survives.
		inner.SetVector2("pos", new UnityEngine.Vector2(3.5f, -2f));
		DEObjectData data = new DEObjectData();
		data.SetString("action", "edit_action");
		data.SetInt("worldId", 42);
		// This is above int's 2147483647, so a value kept as an int would not read back.
		data.SetLong("time", 1234567890123L);
		// 0.75 is exact in binary, so the equality check below is exact.
		data.SetFloat("zoom", 0.75f);
		data.SetBool("first", true);
		data.SetData("0", inner);
		return data;
	}

	static void AssertSample(DEObjectData data) {
		Assert.Equal("edit_action", data.GetString("action"));
		Assert.Equal(42, data.GetInt("worldId"));
		Assert.Equal(1234567890123L, data.GetLong("time"));
		Assert.Equal(0.75f, data.GetFloat("zoom"));
		Assert.True(data.GetBool("first"));
		Assert.Equal("wall", data.GetData("0").GetString("objectTypeId"));
		Assert.Equal(new UnityEngine.Vector2(3.5f, -2f), data.GetData("0").GetVector2("pos"));
	}

	[Fact]
	public void ObjectDataReadsBackFromItsBytesAndItsString() {
		// The byte form and the string form must each give back every field, nested data included.
		AssertSample(DEObjectData.FromBytes(Sample().ToBytes()));
		AssertSample(DEObjectData.FromString(Sample().ToString()));
	}

	[Fact]
	public void ARequestEncodedWithOneSecretDecodesOnlyWithThatSecretAndUntampered() {
		string secret = RC4.CreateSecret(204);
		DEObjectData encoded = new RC4(secret).EncodeWithChecksum(Sample());
		string digest;
		// This is decoded from bytes, as it would arrive.
		AssertSample(new RC4(secret).DecodeWithChecksum(DEObjectData.FromBytes(encoded.ToBytes()), out digest));

		// Any other secret gives null, not altered data.
		Assert.Null(new RC4(RC4.CreateSecret(204)).DecodeWithChecksum(encoded, out digest));
		byte[] body = encoded.GetBytes("data");
		// One flipped bit in the middle of the body must fail the checksum.
		body[body.Length / 2] ^= 1;
		encoded.SetBytes("data", body);
		Assert.Null(new RC4(secret).DecodeWithChecksum(encoded, out digest));
	}

	[Fact]
	public void ASecretWrappedForAStoredKeyPairOpensOnlyWithItsPrivateKey() {
		DEObjectData publicKey;
		RSAParameters privateKey;
		RSA.GenerateKeyPair(1024, out publicKey, out privateKey);
		// ClientSession keeps the private key in PlayerPrefs as text and restores it on the next start
		RSAParameters restored = RSA.Restore(DEObjectData.FromString(RSA.CreatePrivateKeyData(privateKey).ToString()));

		DEObjectData secret = new DEObjectData();
		secret.SetString("rc4Secret", RC4.CreateSecret(204));
		// The public key is made from the restored private key, so the round trip shows that the
		// restore kept the pair whole.
		DEObjectData wrapped = RSA.EncryptToTransferrableData(secret, RSA.CreatePublicKeyData(restored));
		Assert.Equal(secret.GetString("rc4Secret"), RSA.DecryptFromTransferrableData(wrapped, restored).GetString("rc4Secret"));

		DEObjectData otherPublicKey;
		RSAParameters otherPrivateKey;
		RSA.GenerateKeyPair(1024, out otherPublicKey, out otherPrivateKey);
		// Another pair's private key gives null.
		Assert.Null(RSA.DecryptFromTransferrableData(wrapped, otherPrivateKey));
	}

	[Fact]
	public void AnObjectsSheetGivesTheCellsOfItsTypeAndLevel() {
		// The real loader is kept and put back in finally, and the cache is reset on both sides,
		// so no other test reads the fake sheet.
		System.Func<string, string> load = Spreadsheet.loadStringFromResource;
		try {
			Spreadsheet.loadStringFromResource = delegate(string name) {
				// Only Structure_Wall is faked; every other sheet comes from the real loader.
				return name == "Structure_Wall" ? "key\tLVL1\tLVL2\nhitPoints\t100\t250\nbuildTime\t90\t1:30:00\nmaxLevel\t2\t2\n" : load(name);
			};
			SpreadsheetCache.Reset();
			SpreadsheetHelper_Int wall = new SpreadsheetHelper_Int("wall", 2);
			Assert.Equal(250, wall.GetInt("hitPoints"));
			// Level 2 reads column LVL2, where "1:30:00" is 90 minutes.
			Assert.Equal(System.TimeSpan.FromMinutes(90), wall.GetTimeSpan("buildTime"));
			Assert.Equal(2, wall.maxLevel);
			wall.Configure("wall", 1);
			// At level 1 the bare "90" is read as 90 seconds.
			Assert.Equal(System.TimeSpan.FromSeconds(90), wall.GetTimeSpan("buildTime"));
			// A missing key gives the default that was passed in.
			Assert.Equal(-1, wall.GetInt("missing", -1));
		} finally {
			Spreadsheet.loadStringFromResource = load;
			SpreadsheetCache.Reset();
		}
	}
}
