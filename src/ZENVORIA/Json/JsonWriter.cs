using System;
using System.Globalization;
using System.IO;

namespace ZENVORIA.Json
{
    /// <summary>
    /// Writes JSON text step by step (objects, arrays, fields, values) to a text writer, putting
    /// in the separators itself. Compact, or pretty with one field or element to a line.
    /// Its state is plain fields, so a writer left mid-structure can be carried on by another
    /// writer given the same field values.
    /// </summary>
    public class JsonWriter
    {
        private TextWriter output;
        /// <summary>Close closes the output too.</summary>
        private bool ownWriter;
        /// <summary>Number of objects and arrays open.</summary>
        private int depth;
        /// <summary>A value has been written at this depth, so the next one needs a comma.</summary>
        private bool pendingSeparator;
        /// <summary>A field name has been written, so its value comes next.</summary>
        private bool pendingFieldValue;
        private bool compact;
        /// <summary>A field with a null value is written as null; else it is left out.</summary>
        private bool writeNullFields = true;

        /// <summary>
        /// Writes into a string of its own, which <see cref="ToString"/> gives.
        /// </summary>
        public JsonWriter(bool pretty)
            : this(new StringWriter(CultureInfo.InvariantCulture), pretty, true)
        {
        }

        /// <param name="ownWriter">Whether <see cref="Close"/> closes the output.</param>
        public JsonWriter(TextWriter output, bool pretty, bool ownWriter)
        {
            this.output = output;
            this.compact = !pretty;
            this.ownWriter = ownWriter;
        }

        public void WriteObjectStart()
        {
            BeginValue();
            output.Write('{');
            depth++;
            pendingSeparator = false;
        }

        public void WriteObjectEnd()
        {
            EndStructure('}');
        }

        public void WriteArrayStart()
        {
            BeginValue();
            output.Write('[');
            depth++;
            pendingSeparator = false;
        }

        public void WriteArrayEnd()
        {
            EndStructure(']');
        }

        /// <summary>
        /// Writes a field name; the next value written is that field's.
        /// </summary>
        public void WriteObjectFieldName(string name)
        {
            BeginValue();
            WriteString(name);
            output.Write(compact ? ":" : ": ");
            pendingFieldValue = true;
        }

        public void WriteObjectField(string name, object value)
        {
            if (value == null && !writeNullFields)
            {
                return;
            }
            WriteObjectFieldName(name);
            BeginValue();
            WriteValue(value);
            pendingSeparator = true;
        }

        /// <summary>
        /// Writes text that is already JSON as the next value.
        /// </summary>
        public void WriteJSONObjectFromString(string json)
        {
            BeginValue();
            output.Write(string.IsNullOrEmpty(json) ? "null" : json.Trim());
            pendingSeparator = true;
        }

        /// <summary>
        /// Sets whether the next value is preceded by a comma, for a writer that continues a
        /// structure another writer began.
        /// </summary>
        public void ForcePendingSeperator(bool pending)
        {
            pendingSeparator = pending;
        }

        public void Flush()
        {
            output.Flush();
        }

        public void Close()
        {
            output.Flush();
            if (ownWriter)
            {
                output.Close();
            }
        }

        /// <summary>
        /// The text written so far, when the writer writes into a string of its own.
        /// </summary>
        public override string ToString()
        {
            StringWriter stringWriter = output as StringWriter;
            return stringWriter != null ? stringWriter.ToString() : base.ToString();
        }

        private void BeginValue()
        {
            if (pendingFieldValue)
            {
                pendingFieldValue = false;
                return;
            }
            if (pendingSeparator)
            {
                output.Write(',');
            }
            if (depth > 0)
            {
                NewLine();
            }
        }

        private void EndStructure(char close)
        {
            depth--;
            if (pendingSeparator && depth >= 0)
            {
                NewLine();
            }
            output.Write(close);
            pendingSeparator = true;
        }

        private void NewLine()
        {
            if (compact)
            {
                return;
            }
            output.Write('\n');
            for (int i = 0; i < depth; i++)
            {
                output.Write("  ");
            }
        }

        private void WriteValue(object value)
        {
            if (value == null)
            {
                output.Write("null");
            }
            else if (value is string)
            {
                WriteString((string)value);
            }
            else if (value is bool)
            {
                output.Write((bool)value ? "true" : "false");
            }
            else if (value is Enum || value is char)
            {
                WriteString(value.ToString());
            }
            else if (value is double || value is float)
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                output.Write(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible && !(value is DateTime))
            {
                output.Write(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                WriteString(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(value.ToString());
            }
        }

        private void WriteString(string text)
        {
            output.Write('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': output.Write("\\\""); break;
                    case '\\': output.Write("\\\\"); break;
                    case '\b': output.Write("\\b"); break;
                    case '\f': output.Write("\\f"); break;
                    case '\n': output.Write("\\n"); break;
                    case '\r': output.Write("\\r"); break;
                    case '\t': output.Write("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            output.Write("\\u" + ((int)c).ToString("x4"));
                        }
                        else
                        {
                            output.Write(c);
                        }
                        break;
                }
            }
            output.Write('"');
        }
    }
}
