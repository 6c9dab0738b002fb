// Stand-in for LitJson's JsonReader: the JSON text source that JValue.ReadJson parses.
using System;
using System.IO;

namespace LitJson
{
    /// <summary>
    /// LitJSON's reader gives tokens through Read(); this one doesn't.
    /// </summary>
    public class JsonReader : IDisposable
    {
        readonly TextReader _reader;

        public JsonReader(TextReader reader)
        {
            _reader = reader;
        }

        internal string ReadToEnd()
        {
            return _reader.ReadToEnd();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
