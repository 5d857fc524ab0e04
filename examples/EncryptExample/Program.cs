// Encrypts FILE with KEY into FILE.enc, decrypts that into FILE.dec and tells whether the
// text came back the same.
using System;
using System.IO;
using CsCodeEncryptor;

if (args.Length != 2)
{
	Console.Error.WriteLine("usage: EncryptExample FILE KEY");
	return 2;
}
var (file, key) = (args[0], args[1]);

var encryptor = new CodeEncryptor();
encryptor.SetKey(key);
if (!encryptor.EncryptFromFile(file) || !encryptor.SaveEncryptFile(file + ".enc"))
{
	Console.Error.WriteLine($"cannot encrypt {file}");
	return 1;
}
Console.WriteLine($"encrypted to {file}.enc");

var decryptor = new CodeEncryptor();
decryptor.SetKey(key);
if (!decryptor.LoadEncryptFile(file + ".enc") || !decryptor.DecryptToFile(file + ".dec"))
{
	Console.Error.WriteLine("cannot decrypt");
	return 1;
}
var same = File.ReadAllText(file) == File.ReadAllText(file + ".dec");
Console.WriteLine(same ? $"decrypted to {file}.dec: the text is the same" : "decrypted text differs");
return same ? 0 : 1;
