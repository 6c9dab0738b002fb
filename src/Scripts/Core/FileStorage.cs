/*
 * Stores named JSON saves as DES-encrypted ".dat" files inside one directory, and offers static
 * helpers that read or write such a file by full path. Every path runs file stream, CryptoStream,
 * then text and LitJson. Instances and helpers all build the cipher through MakeDes with the same
 * fixed key and IV, so each can read what another wrote. Read hands back a still-open reader
 * wrapped in a ReadResult that the caller disposes; Write, ReadFullPath and WriteFullPath open and
 * close everything within one call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class FileStorage : SaveStorage
    {
        public const string SaveFileExtension = ".dat";
        /// <summary>
        /// Shared by Read and Write. Each use asks it for a new transform, since a CBC transform
        /// carries chaining state for a single stream.
        /// </summary>
        private DES des;
        private string saveDirectory;

        public FileStorage(string saveDirectory)
        {
            this.des = FileStorage.MakeDes();
            // Normalizes the directory so names append directly: " C:\saves " becomes "C:/saves/".
            // An empty directory stays empty, leaving names relative to the working directory.
            this.saveDirectory = saveDirectory.Trim().Replace('\\', '/');
            if (this.saveDirectory.Length > 0 && this.saveDirectory[this.saveDirectory.Length - 1] != '/')
                this.saveDirectory += '/';
        }

        /// <summary>
        /// Returns a failed result for an empty name or a missing file. Nothing is decrypted here,
        /// because the JsonReader reads lazily through the open stream chain. Corrupt data
        /// therefore surfaces only when the caller reads, and the caller must Dispose the result to
        /// close the file.
        /// </summary>
        public override SaveStorageReadResult Read(string name)
        {
            if (string.IsNullOrEmpty(name))
                return (SaveStorageReadResult) new FileStorage.ReadResult((JsonReader) null);
            string path = this.saveDirectory + name + FileStorage.SaveFileExtension;
            if (!File.Exists(path))
                return (SaveStorageReadResult) new FileStorage.ReadResult((JsonReader) null);
            Stream stream = (Stream) null;
            ICryptoTransform cryptoTransform = (ICryptoTransform) null;
            TextReader textReader = (TextReader) null;
            try
            {
                stream = (Stream) File.OpenRead(path);
                cryptoTransform = this.des.CreateDecryptor();
                stream = (Stream) new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read);
                textReader = (TextReader) new StreamReader(stream);
                return (SaveStorageReadResult) new FileStorage.ReadResult(new JsonReader(textReader))
                {
                    CryptoTransform = cryptoTransform,
                    Reader = textReader
                };
            }
            catch
            {
                // Disposing the StreamReader also closes the CryptoStream and the file beneath it,
                // so the raw stream is disposed on its own only when the reader was never built.
                if (textReader != null)
                    textReader.Dispose();
                else if (stream != null)
                    stream.Dispose();
                if (cryptoTransform != null)
                    cryptoTransform.Dispose();
                return (SaveStorageReadResult) new FileStorage.ReadResult((JsonReader) null);
            }
        }

        /// <summary>
        /// Reports success both for an empty name and for a missing file, so deleting nothing
        /// counts as done.
        /// </summary>
        public override SaveStorageWriteResult Delete(string name)
        {
            if (string.IsNullOrEmpty(name))
                return (SaveStorageWriteResult) new FileStorage.WriteResult(true);
            string path = this.saveDirectory + name + FileStorage.SaveFileExtension;
            if (File.Exists(path))
                File.Delete(path);
            return (SaveStorageWriteResult) new FileStorage.WriteResult(true);
        }

        /// <summary>
        /// Creates or overwrites the file and lets writer serialize data through a JsonWriter. Any
        /// exception, including one thrown by writer, becomes a false result instead of
        /// propagating.
        /// </summary>
        public override SaveStorageWriteResult Write(string name, Action<object, JsonWriter> writer, object data)
        {
            if (string.IsNullOrEmpty(name))
                return (SaveStorageWriteResult) new FileStorage.WriteResult(false);
            string path = this.saveDirectory + name + FileStorage.SaveFileExtension;
            bool success;
            try
            {
                // The nested usings dispose innermost first: the StreamWriter flushes its text,
                // the CryptoStream writes the final padded block, and then the file closes.
                // Closing the file before the CryptoStream would lose that last block.
                using (FileStream stream = File.Create(path))
                {
                    using (ICryptoTransform encryptor = this.des.CreateEncryptor())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream) stream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter w = new StreamWriter((Stream) cryptoStream, Encoding.UTF8))
                            {
                                JsonWriter jsonWriter = new JsonWriter((TextWriter) w);
                                // With validation off, the callback can write any token sequence
                                // without LitJson checking object and array nesting.
                                jsonWriter.Validate = false;
                                writer(data, jsonWriter);
                            }
                        }
                    }
                }
                success = true;
            }
            catch
            {
                success = false;
            }
            return (SaveStorageWriteResult) new FileStorage.WriteResult(success);
        }

        /// <summary>
        /// Each call returns a new provider with the same fixed key and IV, in CBC mode with PKCS7
        /// padding. The static helpers dispose their copy; the constructor's copy lives with the
        /// instance.
        /// </summary>
        private static DES MakeDes()
        {
            return (DES) new DESCryptoServiceProvider()
            {
                Key = new byte[8]{ (byte) 2, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0 },
                IV = new byte[8]{ (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0, (byte) 0 },
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
        }

        /// <summary>
        /// Reads and parses a whole save by absolute path. It returns null for another extension
        /// (compared case-insensitively, so ".DAT" passes), for a missing file, for JSON whose root
        /// is not an object, or for any exception such as a decryption failure. The value is read
        /// completely before the usings close the streams.
        /// </summary>
        public static JObject ReadFullPath(string fullPath)
        {
            try
            {
                if (!string.Equals(Path.GetExtension(fullPath), FileStorage.SaveFileExtension, StringComparison.InvariantCultureIgnoreCase) || !File.Exists(fullPath))
                    return (JObject) null;
                using (FileStream fileStream = File.OpenRead(fullPath))
                {
                    using (DES des = FileStorage.MakeDes())
                    {
                        using (ICryptoTransform decryptor = des.CreateDecryptor())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream((Stream) fileStream, decryptor, CryptoStreamMode.Read))
                            {
                                using (StreamReader streamReader = new StreamReader((Stream) cryptoStream))
                                {
                                    using (JsonReader reader = new JsonReader((TextReader) streamReader))
                                    {
                                        JValue jvalue = JValue.ReadJson(reader);
                                        if ((object) jvalue != null && jvalue.ValueType == JValueType.Object)
                                            return (JObject) jvalue;
                                        return (JObject) null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return (JObject) null;
            }
        }

        /// <summary>
        /// Counterpart of ReadFullPath, with its own cipher instance. Unlike Write it has no catch,
        /// so I/O and serialization exceptions reach the caller.
        /// </summary>
        public static void WriteFullPath(string fullPath, JObject data)
        {
            using (FileStream fileStream = File.Create(fullPath))
            {
                using (DES des = FileStorage.MakeDes())
                {
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream) fileStream, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter w = new StreamWriter((Stream) cryptoStream, Encoding.UTF8))
                            {
                                JsonWriter writer = new JsonWriter((TextWriter) w);
                                writer.Validate = false;
                                JValue.WriteJson((JValue) data, writer);
                            }
                        }
                    }
                }
            }
        }

        private bool Verify(string path)
        {
            try
            {
                using (FileStream fileStream = File.OpenRead(path))
                {
                    using (ICryptoTransform decryptor = des.CreateDecryptor())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream) fileStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader((Stream) cryptoStream))
                            {
                                JsonReader reader = new JsonReader((TextReader) streamReader);
                                JValue.ReadJson(reader);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Data is the save's JsonReader or null. IsSuccess only reflects whether a reader exists,
        /// and IsCompleted is set at once because reading here is synchronous.
        /// </summary>
        private class ReadResult : SaveStorageReadResult
        {
            [NonSerialized]
            public ICryptoTransform CryptoTransform;
            public TextReader Reader;

            public ReadResult(JsonReader reader)
            {
                this.Data = reader;
                this.IsCompleted = true;
                this.IsSuccess = reader != null;
            }

            /// <summary>
            /// Releases the reader, and with it the streams, then the transform kept by Read,
            /// before the base cleanup.
            /// </summary>
            public override void Dispose()
            {
                if (this.Reader != null)
                    this.Reader.Dispose();
                if (this.CryptoTransform != null)
                    this.CryptoTransform.Dispose();
                base.Dispose();
            }
        }

        private class WriteResult : SaveStorageWriteResult
        {
            public WriteResult(bool success)
            {
                this.IsCompleted = true;
                this.IsSuccess = success;
            }
        }
    }
}
