/*
 * Keeps key/value settings in a JSON object that is stored encrypted in the config file obtained
 * from the file system. The constructor loads and decrypts that file once, and starts from an
 * empty object if anything fails. Set and Remove change the in-memory object and then rewrite the
 * whole file, while Get reads only from memory. Each value is kept as a JSON string holding the
 * serialized data. Encryption derives an AES-256 key from a fixed pass phrase with PBKDF2, using a
 * fresh random salt and IV on every save, and stores both in front of the ciphertext.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Reactive.Bindings;

using Serilog;

using VisionExchangeApp.Infrastructures.FileSystem;
using System.Collections.Generic;

namespace VisionExchangeApp.Services.Configuration
{

    /// <summary>
    /// サービスクラス
    /// xamarinで設定ファイルを記載する
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Together with each file's salt, this derives the key, so changing it leaves existing
        /// files undecryptable and the constructor falls back to an empty configuration.
        /// </summary>
        private const string PASS_PHRASE = "YOUR_PASS_PHRASE";
        private readonly JObject _config;
        private readonly IFile _configFile;

        private readonly ILogger _logger;
        public ReactiveProperty<bool> EnableUserTokenAuthentication { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConfigurationService(IFileSystem fileSystem, ILogger logger)
        {
            _logger = logger;
            _configFile = fileSystem.GetConfigFile();

            try
            {
                // Any failure in loading, base64 decoding, decryption or JSON parsing ends up in
                // the catch below.
                _config = JsonConvert.DeserializeObject<JObject>(Decrypt(_configFile.Load(), PASS_PHRASE));
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Failed to load conf file.");
                _config = new JObject();
            }
        }

        /// <summary>
        /// 設定を書き込む
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="data"></param>
        public void Set<T>(string key, T data)
        {
            // JObject.Add throws when the key already exists, so existing keys are replaced
            // through the indexer instead.
            if (_config.GetValue(key) != null)
            {
                _config[key] = JsonConvert.SerializeObject(data);
            }
            else
            {
                _config.Add(key, JsonConvert.SerializeObject(data));
            }

            // A new salt and IV are drawn on each save, so the file's contents change even when
            // the settings are the same.
            _configFile.Save(Encrypt(_config.ToString(), PASS_PHRASE));
        }

        /// <summary>
        /// 設定を読み込む
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T Get<T>(string key)
        {
            if (_config.GetValue(key) != null)
            {
                // The stored value is a string holding JSON, so Set("n", 5) stores "5", and
                // Get<int>("n") parses that back to 5.
                return JsonConvert.DeserializeObject<T>(_config.GetValue(key).ToString());
            }
            else
            {
                // A missing key gives the type's default: null for reference types, 0 for int,
                // false for bool.
                return default(T);
            }
        }

        /// <summary>
        /// 設定を削除
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            if (_config.GetValue(key) != null)
            {
                _config.Remove(key);
            }

            // The file is rewritten even when the key was absent.
            _configFile.Save(Encrypt(_config.ToString(), PASS_PHRASE));
        }

        /// <summary>
        /// Returns base64 of a 32-byte salt, then a 16-byte IV, then the AES-CBC ciphertext;
        /// Decrypt splits the bytes at these sizes, so the two must stay in step. A 10-byte
        /// plaintext pads to 16 bytes, giving 64 bytes, or 88 base64 characters.
        /// </summary>
        private string Encrypt(string plainText, string passPhrase)
        {
            var PlainText = plainText;
            byte[] keyAndIvSalt = Generate256BitsOfRandomEntropy();
            byte[] vectorSalt = Generate128BitsOfRandomEntropy();

            var plainStream = Encoding.UTF8.GetBytes(PlainText);
            // The iteration count and key length must match those in Decrypt, or the derived key
            // differs and decryption fails.
            using (var key = new Rfc2898DeriveBytes(passPhrase, keyAndIvSalt, 1000))
            {
                var keyBytes = key.GetBytes(32);

                using (var symmetricKey = Aes.Create())
                {
                    symmetricKey.BlockSize = 128;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, vectorSalt))
                    {
                        using (var memStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                            {
                                // 暗号化
                                cryptoStream.Write(plainStream, 0, plainStream.Length);
                                // This writes the final padded block; without it the last block
                                // would be missing from memStream.
                                cryptoStream.FlushFinalBlock();

                                return Convert.ToBase64String(
                                            (keyAndIvSalt.Concat(vectorSalt))
                                            .ToArray().Concat(memStream.ToArray())
                                            .ToArray());
                            }
                        }
                    }
                }
            }
        }

        private string Decrypt(string cipherText, string passPhrase)
        {
            var fullCipher = Convert.FromBase64String(cipherText);
            // The offsets 32 and 48 mirror the salt and IV sizes written by Encrypt.
            var keyAndIvSalt = fullCipher.Take(32).ToArray();
            var vectorSalt = fullCipher.Skip(32).Take(16).ToArray();
            var cipher = fullCipher.Skip(48).Take(fullCipher.Length - 48).ToArray();

            using (var key = new Rfc2898DeriveBytes(passPhrase, keyAndIvSalt, 1000))
            {
                var keyBytes = key.GetBytes(32);

                using (var symmetricKey = Aes.Create())
                {
                    symmetricKey.BlockSize = 128;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, vectorSalt))
                    {
                        using (var memStream = new MemoryStream(cipher))
                        {
                            using (var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                            {
                                // PKCS7 adds 1 to 16 bytes of padding, so the plaintext is always
                                // shorter than the ciphertext and fits in this buffer.
                                var secret = new byte[cipher.Length];
                                // Reads until the end of the plaintext; the count trims the
                                // buffer to the bytes actually read.
                                var count = cryptoStream.ReadAtLeast(secret, secret.Length, false);
                                return Encoding.UTF8.GetString(secret, 0, count);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 16 bytes matches the 128-bit AES block size, which is the IV length CBC needs.
        /// </summary>
        private byte[] Generate128BitsOfRandomEntropy()
        {
            var randomBytes = new byte[16];
            using (var entropy = RandomNumberGenerator.Create())
            {
                entropy.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        private byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            using (var entropy = RandomNumberGenerator.Create())
            {
                entropy.GetBytes(randomBytes);
            }
            return randomBytes;
        }
    }
}
