/*
 * Keeps application settings as one JSON object in memory. The object is loaded at construction
 * from a file whose text is AES-encrypted with a key derived from a fixed pass phrase, and the
 * whole file is rewritten after each Set or Remove. Each value is stored as the JSON text of the
 * serialized value, and Get deserializes that text back to the requested type. Subscribers
 * register for a key and an exact type, and Set calls the matching ones before it stores the
 * value. If loading, decrypting or parsing fails, the service logs a warning and starts with an
 * empty object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VisionExchangeApp.Infrastructures.FileSystem;

namespace VisionExchangeApp.Services.Configuration
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly JObject _config;
        private readonly IFile _configFile;
        private readonly ILogger _logger;
        /// <summary>
        /// Every encryption and decryption key is derived from this phrase, so a file written with
        /// a different phrase normally cannot be read and the constructor falls back to empty
        /// settings.
        /// </summary>
        private const string PASS_PHRASE = "<CONFIG_PASS_PHRASE>";

        /// <summary>
        /// Read when the constructor builds its serializer: false selects Ignore for unknown
        /// members and Include for null values.
        /// </summary>
        public bool EnforceMissingMemberHandling { get; private set; }
        public bool IgnoreNullValues { get; private set; }

        public ConfigurationService(IFileSystem fileSystem, ILogger logger)
        {
            _logger = logger;
            _configFile = fileSystem.GetConfigFile();

            try
            {
                // Load returns Base64 text, which Decrypt splits into the salt, IV and ciphertext
                // layout that Encrypt writes.
                Stream dataStream = Decrypt(_configFile.Load(), PASS_PHRASE);

                using (StreamReader reader = new StreamReader(dataStream))
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer()
                    {
                        MissingMemberHandling = EnforceMissingMemberHandling ? MissingMemberHandling.Error : MissingMemberHandling.Ignore,
                        NullValueHandling = IgnoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
                    };

                    // Any exception from reading, decrypting or parsing lands in the catch below.
                    _config = jsonSerializer.Deserialize<JObject>(jsonReader);
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Failed to load conf file.");
                // Keeps _config non-null so that Get, Set and Remove still work. The unreadable
                // file stays untouched until the first Set or Remove overwrites it.
                _config = new JObject();
            }
        }

        /// <summary>
        /// The same list instance is handed to each Subscriber so that its Dispose can remove the
        /// subscriber from this list.
        /// </summary>
        private List<Subscriber> _subscribers = new List<Subscriber>();

        public void Set<T>(string key, T data)
        {
            // Notify runs before the value is stored, so a handler that calls Get for this key
            // still sees the old value. A handler that throws aborts the Set before anything is
            // stored or saved.
            Notify(key, data);

            // JObject.Add throws on a duplicate key, so an existing key is replaced instead. For
            // example, Set("Volume", 5) stores the text "5", and Set("Name", "a") stores "\"a\""
            // including the quotes.
            if (_config.GetValue(key) != null)
            {
                _config[key] = JsonConvert.SerializeObject(data);
            }
            else
            {
                _config.Add(key, JsonConvert.SerializeObject(data));
            }

            // Each save uses a fresh random salt and IV, so saving identical settings twice
            // produces different file contents.
            _configFile.Save(Encrypt(_config.ToString(), PASS_PHRASE));
        }

        private void Notify<T>(string key, T data)
        {
            // Type matching is exact, so a Subscribe<object> handler never receives Set<string>.
            // ToList takes a snapshot, so a handler that unsubscribes does not modify the list
            // while it is being enumerated.
            var subscribers = _subscribers.Where((s) => s.Key == key && s.Type == typeof(T)).ToList();
            foreach (var subscriber in subscribers)
            {
                subscriber.Action(data);
            }
        }

        public T Get<T>(string key)
        {
            if (_config.GetValue(key) != null)
            {
                // The stored text "5" comes back from Get<int> as 5. A missing key returns
                // default, so a missing int reads as 0, the same as a stored 0.
                return JsonConvert.DeserializeObject<T>(_config.GetValue(key).ToString());
            }

            return default;
        }

        public void Remove(string key)
        {
            if (_config.GetValue(key) != null)
            {
                _config.Remove(key);
            }

            // The file is rewritten even when the key was absent.
            _configFile.Save(Encrypt(_config.ToString(), PASS_PHRASE));
        }

        public IDisposable Subscribe<T>(string key, Action<T> action)
        {
            // The typed action is wrapped as Action<object>. The cast matches because Notify only
            // calls subscribers whose Type equals the T passed to Set.
            var subscriber = new Subscriber(key, typeof(T), (value) => { action((T)value); }, _subscribers);

            _subscribers.Add(subscriber);

            // Disposing the returned object ends the subscription.
            return subscriber;
        }

        private string Encrypt(string plainText, string passPhrase)
        {
            // The 32-byte salt feeds key derivation and the 16-byte IV starts CBC. Both are stored
            // in front of the ciphertext so that Decrypt can recover them.
            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate128BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, 1000))
            {
                // A 32-byte key selects AES-256.
                var keyBytes = password.GetBytes(256 / 8);

                using (var symmetricKey = Aes.Create())
                {
                    symmetricKey.BlockSize = 128;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the final padded block, so memoryStream
                                // holds the complete ciphertext before ToArray.
                                cryptoStream.FlushFinalBlock();

                                // The output is salt then IV then ciphertext. For example, 10
                                // bytes of plaintext pad to 16 bytes, giving 32+16+16 = 64 bytes,
                                // which is 88 Base64 characters.
                                var cipherTextBytes = saltStringBytes;

                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();

                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        private Stream Decrypt(string cipherText, string passPhrase)
        {
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            // Bytes 0–31 are the salt, bytes 32–47 the IV, and the rest is ciphertext.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(256 / 8).ToArray();
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(256 / 8).Take(128 / 8).ToArray();
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((256 / 8) + (128 / 8)).Take(cipherTextBytesWithSaltAndIv.Length - ((256 / 8) + (128 / 8))).ToArray();
            
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, 1000))
            {
                var keyBytes = password.GetBytes(256 / 8);

                using (var symmetricKey = Aes.Create())
                {
                    symmetricKey.BlockSize = 128;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The ciphertext length is an upper bound for the plaintext,
                                // because PKCS7 padding only adds bytes.
                                var plainTextBytes = new byte[cipherTextBytes.Length];
                                // With throwOnEndOfStream false, ReadAtLeast reads until the
                                // buffer is full or the stream ends. It returns the real plaintext
                                // length, with the padding already stripped.
                                var decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);

                                var plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                                // The caller owns the returned stream. The constructor disposes it
                                // through its StreamReader.
                                return new MemoryStream(Encoding.UTF8.GetBytes(plainText));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a 16-byte buffer from the cryptographic random generator, the size of an AES block
        /// and of the IV.
        /// </summary>
        private byte[] Generate128BitsOfRandomEntropy()
        {
            var randomBytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        private byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        /// <summary>
        /// A subscription entry holding only a weak reference to the owning list. Dispose clears
        /// the callback and removes this entry if the list is still reachable. Calling Dispose a
        /// second time removes nothing more.
        /// </summary>
        private class Subscriber : IDisposable
        {
            private WeakReference<List<Subscriber>> _subscribers;

            public string Key { get; private set; }
            public Type Type { get; private set; }

            public Action<object> Action { get; private set; }

            public Subscriber(string key, Type type, Action<object> action, List<Subscriber> subscribers)
            {
                _subscribers = new WeakReference<List<Subscriber>>(subscribers);
                Key = key;
                Type = type;
                Action = action;
            }

            public void Dispose()
            {
                Action = null;

                if (_subscribers.TryGetTarget(out var subscribers))
                {
                    subscribers.Remove(this);
                }
            }
        }
    }
}
