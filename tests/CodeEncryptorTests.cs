/*
 * Round-trips text through CodeEncryptor with a string key, with a seed and key pair, and through
 * files, and checks DecodePassword. Encrypted runs the encrypting side and returns a copy of the
 * cipher bytes, which a separate instance then decrypts with the same key.
 */
using CsCodeEncryptor;
using Xunit;

public class CodeEncryptorTests
{
	static byte[] Encrypted(Action<CodeEncryptor> setKey, string text)
	{
		var encryptor = new CodeEncryptor();
		setKey(encryptor);
		encryptor.SetData(text);
		Assert.True(encryptor.Encrypt());
		return encryptor.GetCopiedEncryptData();
	}

	[Fact]
	public void StringKeyRoundTripsAndDecryptsTwice()
	{
		var data = Encrypted(e => e.SetKey("secret"), "hello, world");
		var decryptor = new CodeEncryptor();
		decryptor.SetKey("secret");
		decryptor.SetEncryptData(data);
		Assert.True(decryptor.Decrypt());
		Assert.Equal("hello, world", decryptor.GetDataString());
		// Decrypt can run twice on the same loaded data with the same result.
		Assert.True(decryptor.Decrypt());
		Assert.Equal("hello, world", decryptor.GetDataString());
	}

	[Fact]
	public void SeedKeyRoundTripsAndWrongKeyFails()
	{
		var data = Encrypted(e => e.SetKey("seed", "key"), "some text");
		var decryptor = new CodeEncryptor();
		decryptor.SetKey("seed", "key");
		decryptor.SetEncryptData(data);
		Assert.True(decryptor.Decrypt());
		Assert.Equal("some text", decryptor.GetDataString());

		var wrong = new CodeEncryptor();
		wrong.SetKey("seed", "other");
		wrong.SetEncryptData(data);
		// Same seed but a different key makes Decrypt report failure.
		Assert.False(wrong.Decrypt());
	}

	[Fact]
	public void FileRoundTrip()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		var source = Path.Combine(dir, "a.txt");
		File.WriteAllText(source, "line 1\nline 2\n");
		var encryptor = new CodeEncryptor();
		encryptor.SetKey("k");
		Assert.True(encryptor.EncryptFromFile(source));
		Assert.True(encryptor.SaveEncryptFile(Path.Combine(dir, "a.enc")));

		var decryptor = new CodeEncryptor();
		decryptor.SetKey("k");
		Assert.True(decryptor.LoadEncryptFile(Path.Combine(dir, "a.enc")));
		Assert.True(decryptor.DecryptToFile(Path.Combine(dir, "b.txt")));
		Assert.Equal("line 1\nline 2\n", File.ReadAllText(Path.Combine(dir, "b.txt")));
	}

	[Fact]
	public void DecodePasswordReadsValueEncryptedUnderTheKey()
	{
		var key = "pass-key";
		// The seed is the key's characters summed as signed bytes and passed as text: 813 for
		// pass-key. DecodePassword takes the key and the Base64 data.
		var seed = key.Sum(c => (sbyte)c);
		var data = Encrypted(e => e.SetKey($"{seed}", key), "p@ssw0rd");
		Assert.Equal("p@ssw0rd", CodeEncryptor.DecodePassword(key, Convert.ToBase64String(data)));
		// Under another key DecodePassword gives an empty string.
		Assert.Equal("", CodeEncryptor.DecodePassword("other-key", Convert.ToBase64String(data)));
	}
}
