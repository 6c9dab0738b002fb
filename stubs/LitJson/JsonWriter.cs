// Stand-in for LitJson's JsonWriter: writes JSON text to a TextWriter token by token.
// With Validate on (the default) a misplaced token (a value where a property name belongs, or the reverse) throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
    public class JsonWriter
    {
        class Context
        {
            public bool isObject;
            public bool hasItems;
            public bool hasName;
        }

        readonly TextWriter _writer;
        readonly Stack<Context> _contexts = new Stack<Context>();

        public bool Validate { get; set; }

        public JsonWriter(TextWriter writer)
        {
            _writer = writer;
            Validate = true;
        }

        public void WriteObjectStart()
        {
            BeginValue();
            _writer.Write('{');
            _contexts.Push(new Context { isObject = true });
        }

        public void WriteObjectEnd()
        {
            End(true);
            _writer.Write('}');
        }

        public void WriteArrayStart()
        {
            BeginValue();
            _writer.Write('[');
            _contexts.Push(new Context());
        }

        public void WriteArrayEnd()
        {
            End(false);
            _writer.Write(']');
        }

        public void WritePropertyName(string name)
        {
            var c = _contexts.Count > 0 ? _contexts.Peek() : null;
            // Misplaced tokens throw InvalidOperationException in this stub, here and in
            // BeginValue and End. LitJson throws its own JsonException.
            if (Validate && (c == null || !c.isObject || c.hasName))
                throw new InvalidOperationException("JSON property name is not expected here");
            if (c != null)
            {
                if (c.hasItems)
                    _writer.Write(',');
                c.hasItems = true;
                c.hasName = true;
            }
            WriteString(name);
            _writer.Write(':');
        }

        public void Write(string value)
        {
            BeginValue();
            if (value == null)
                _writer.Write("null");
            else
                WriteString(value);
        }

        public void Write(bool value)
        {
            BeginValue();
            _writer.Write(value ? "true" : "false");
        }

        public void Write(long value)
        {
            BeginValue();
            _writer.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(double value)
        {
            BeginValue();
            // A whole number such as 3.0 is written as "3" here. LitJson appends ".0" when a
            // double's text has neither '.' nor 'E'.
            _writer.Write(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void WriteNull()
        {
            BeginValue();
            _writer.Write("null");
        }

        void BeginValue()
        {
            if (_contexts.Count == 0)
                return;
            var c = _contexts.Peek();
            if (c.isObject)
            {
                if (Validate && !c.hasName)
                    throw new InvalidOperationException("JSON value without a property name");
                c.hasName = false;
            }
            else
            {
                if (c.hasItems)
                    _writer.Write(',');
                c.hasItems = true;
            }
        }

        void End(bool isObject)
        {
            if (Validate && (_contexts.Count == 0 || _contexts.Peek().isObject != isObject || _contexts.Peek().hasName))
                throw new InvalidOperationException("JSON " + (isObject ? "object" : "array") + " end is not expected here");
            _contexts.Pop();
        }

        void WriteString(string s)
        {
            var sb = new StringBuilder(s.Length + 2);
            sb.Append('"');
            foreach (char ch in s)
            {
                switch (ch)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (ch < ' ')
                            sb.Append("\\u").Append(((int)ch).ToString("x4"));
                        else
                            sb.Append(ch);
                        break;
                }
            }
            sb.Append('"');
            _writer.Write(sb.ToString());
        }
    }
}
