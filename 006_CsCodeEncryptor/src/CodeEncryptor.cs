/*
 * Moves data between a plain buffer and an encrypted buffer. Encrypting gzip-compresses the data,
 * AES-encrypts it with a key derived from a string, masks it with a key-seeded XOR stream and
 * prefixes a six-byte header. Decrypting reverses those steps. Every SetData, SetEncryptData and
 * successful Load call clears both buffers first, so only one side is filled until Encrypt or
 * Decrypt fills the other. SetKey must run before either direction, and both directions need the
 * same key.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using cssys;
namespace CsCodeEncryptor
{
    public class CodeEncryptor
    {
        /// <summary>
        /// Written into every header; DecryptCore returns null for any input whose header carries
        /// another value.
        /// </summary>
        public const short Version = 250;

        private byte[]    _data;
        private byte[]    _encData;
        /// <summary>
        /// Size of the unmasked header: the int payload length followed by the short Version.
        /// </summary>
        private const int HeadSize = 6;

        /// <summary>
        /// Only bytes 0, 8 to 23 and 16 feed the mask and IV; the whole array is passed to AES as
        /// the key.
        /// </summary>
        private byte[] _key = new byte[32];
        public CodeEncryptor()
        {
        }
        public void Clear()
        {
            _data    = null;
            _encData = null;
        }
        /// <summary>
        /// The SHA-256 digest of the UTF-8 bytes always yields 32 bytes.
        /// </summary>
        public void SetKey(string keyString)
        {
            var    utf_key = Encoding.UTF8.GetBytes(keyString);
            SHA256 sha_key = SHA256.Create();
            _key = sha_key.ComputeHash(utf_key);
        }
        /// <summary>
        /// Used by DecodePassword with the decimal seed string.
        /// </summary>
        public void SetKey(string seed, string keyString)
        {
            _key = Crypto.HmacSha256(seed, keyString);
        }
        public byte[] GetData()
        {
            return _data;
        }
        /// <summary>
        /// Returns a fresh array, so callers can modify it without touching the internal buffer
        /// that GetData hands out directly.
        /// </summary>
        public byte[] GetCopiedData()
        {
            if(_data != null)
            {
                var data = new byte[_data.Length];
                Buffer.BlockCopy(_data, 0, data, 0, _data.Length);
                return data;
            }
            return null;
        }
        public string GetDataString(string encoding = null)
        {
            if(_data != null)
            {
                return Encoding.GetEncoding(encoding ?? "UTF-8").GetString(_data);
            }
            return null;
        }
        public byte[] GetEncryptData()
        {
            return _encData;
        }
        public byte[] GetCopiedEncryptData()
        {
            if(_encData != null)
            {
                var data = new byte[_encData.Length];
                Buffer.BlockCopy(_encData, 0, data, 0, _encData.Length);
                return data;
            }
            return null;
        }
        public string GetEncryptDataBase64()
        {
            if(_encData != null)
            {
                return Convert.ToBase64String(_encData);
            }
            return null;
        }
        /// <summary>
        /// Stores the caller's array itself, so later changes to it alter what Encrypt reads.
        /// </summary>
        public void SetData(byte[] data)
        {
            Clear();
            _data = data;
        }
        public void SetData(string data)
        {
            Clear();
            _data = Encoding.UTF8.GetBytes(data);
        }
        public void SetEncryptData(byte[] encryptData)
        {
            Clear();
            _encData = encryptData;
        }
        public void SetEncryptDataBase64(string encryptBase64)
        {
            Clear();
            _encData = Convert.FromBase64String(encryptBase64);
        }
        /// <summary>
        /// Clear runs only after a successful read, so a failed load leaves the previous buffers in
        /// place.
        /// </summary>
        public bool LoadRawFile(string path)
        {
            var data = SFiles.ReadBinaryFile(path);
            if(data != null)
            {
                Clear();
                _data = data;
                return true;
            }
            return false;
        }
        public bool SaveRawFile(string path)
        {
            return _data != null && SFiles.WriteBinaryFile(path, _data);
        }
        public bool LoadEncryptFile(string path)
        {
            var data = SFiles.ReadBinaryFile(path);
            if(data != null)
            {
                Clear();
                _encData = data;
                return true;
            }
            return false;
        }
        public bool SaveEncryptFile(string path)
        {
            return _encData != null && SFiles.WriteBinaryFile(path, _encData);
        }
        public bool EncryptFromFile(string path)
        {
            var raw_data = SZip.GZipCompressFromFile(path);
            if(raw_data == null)
                return false;
            return EncryptCore(raw_data);
        }
        public bool DecryptToFile(string path)
        {
            var data = DecryptCore();
            if(data == null)
                return false;
            return SZip.GZipDecompressToFile(data, path);
        }
        public bool Encrypt()
        {
            if(_data != null)
            {
                var raw_data = SZip.GZipCompress(_data);
                if(raw_data == null)
                    return false;
                return EncryptCore(raw_data);
            }
            return false;
        }
        /// <summary>
        /// Replaces _data with the decompressed bytes and leaves _encData unchanged.
        /// </summary>
        public bool Decrypt()
        {
            var data = DecryptCore();
            if(data == null)
                return false;
            _data = SZip.GZipDecompress(data);
            return true;
        }

        /// <summary>
        /// Takes each of the first n characters as an offset (its code minus 'a' minus i mod 16),
        /// then subtracts it from the character at i+n+1. The middle character is skipped. With
        /// length 2n+1, for example "ab_cd", i=0 gives offset 0 and 'c', and i=1 gives 98-97-1=0
        /// and 'd', producing "cd".
        /// </summary>
        public static string DecodeKey(string encodedKey)
        {
            var buffer = new StringBuilder();
            int length = encodedKey.Length / 2;
            for(int i = 0; i < length; ++i)
            {
                int offset = encodedKey[i] - 97 - (i & 0x0f);
                int ch = encodedKey[i + length + 1] - offset;
                buffer.Append((char)ch);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Returns an empty string when decryption fails.
        /// </summary>
        public static string DecodePassword(string key, string base64)
        {
            int seed = 0;
            foreach(var v in key)
            {
                // Casting to sbyte keeps only the low byte as a signed value, so 'é' (0xE9) adds
                // -23.
                seed += (sbyte)v;
            }

            var encryptor = new CodeEncryptor();
            encryptor.SetKey($"{seed}", key);
            encryptor.SetEncryptDataBase64(base64);
            if(encryptor.Decrypt() == false)
            {
                return string.Empty;
            }

            var pass = encryptor.GetDataString();
            return pass;
        }
        public bool EncryptCore(byte[] data)
        {
            if(data != null)
            {
                var aesCrypt   = CreateAesCrypt();
                // This is the compressed length before AES. DecryptCore compares it against the
                // decrypted length.
                int right_size = data.Length;
                data = aesCrypt.Encrypt(data);

                // Each step multiplies rand by last (int overflow wraps) and XORs its low byte
                // into the data. last then absorbs the masked byte, so each mask depends on all
                // earlier output.
                int last = 12595025 - (sbyte)_key[16];
                int rand = (sbyte)_key[0];
                for(int i = 0; i < data.Length; i++)
                {
                    rand = rand * last;
                    data[i] ^= (byte)rand;
                    last ^= (sbyte)data[i];
                }
                // Layout is the int length, the short Version, then the masked ciphertext. The
                // header itself is never masked.
                var bbf = new ByteBuffer(data.Length + HeadSize);
                bbf.PutInt(right_size);
                bbf.PutShort(Version);
                bbf.PutByteArray(data);
                _encData = bbf.ToArray();
                return true;
            }
            return false;
        }
        public byte[] DecryptCore()
        {
            if(_encData != null)
            {
                // Works on a clone so _encData stays intact and can be decrypted again.
                var encData = (byte[])_encData.Clone();
                var aesCrypt = CreateAesCrypt();
                int last     = 12595025 - (sbyte)_key[16];
                int rand     = (sbyte)_key[0];
                for(int i = 0; i < encData.Length - HeadSize; i++)
                {
                    rand     = rand * last;
                    // last absorbs the byte before it is unmasked, which is the same masked value
                    // EncryptCore absorbed after masking. Swapping these lines would desynchronise
                    // the stream.
                    last     ^= (sbyte)encData[HeadSize + i];
                    encData[HeadSize + i] ^= (byte)rand;
                }
                var bbf      = new ByteBuffer(encData,0);
                var filesLen = bbf.GetInt();
                var ver      = bbf.GetShort();
                if(ver != Version)
                {
                    return null;
                }
                var data    = bbf.GetByteArray(encData.Length - HeadSize);
                var newData = aesCrypt.Decrypt(data);
                // A null result or a length that differs from the header makes the whole
                // decryption fail.
                if(newData == null || filesLen != newData.Length)
                {
                    return null;
                }
                return newData;
            }
            return null;
        }
        protected Crypto.AesCrypto CreateAesCrypt()
        {
            // The IV starts as key bytes 8 to 23. Each byte is first folded into last and then
            // XORed with last's low byte, so each IV byte depends on every earlier one.
            var iv = new byte[16];
            Buffer.BlockCopy(_key, 8, iv, 0, 16);

            var last = 1202505 - (sbyte)_key[16];
            for(int i = 0; i < 16; ++i)
            {
                last   ^= (sbyte)iv[i];
                iv[i] ^= (byte)last;
            }

            return new Crypto.AesCrypto(null) { IV = iv, Key = _key };
        }
    }
}
