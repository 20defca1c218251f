// Stands in for the xBIM library's ISO 10303-21 (STEP physical file) reading and writing; written from the callers
// in this project. Records keep their text as read, so writing a model back loses nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Xbim.IO.Step21
{
    /// <summary>Reference to another record (#label).</summary>
    internal struct StepRef
    {
        public int Label;
    }

    /// <summary>Enumeration value other than .T./.F. (for example .MILLI. or .U.).</summary>
    internal sealed class StepEnum
    {
        public string Name;
    }

    /// <summary>Typed value such as IFCLABEL('x').</summary>
    internal sealed class StepTyped
    {
        public string Type;
        public object Value;
    }

    /// <summary>Reads the statements of a STEP file: header statements as text, data records as label and body.</summary>
    internal static class StepReader
    {
        /// <summary>The encoding files are read and written with: one char per byte, so every byte survives a round trip.</summary>
        public static readonly Encoding FileEncoding = Encoding.GetEncoding("ISO-8859-1");

        public static void Read(TextReader reader, long length, Action<string> header, Action<int, string, string> record, Action<int> progress)
        {
            var sb = new StringBuilder();
            var buffer = new char[65536];
            bool inString = false, inComment = false, inData = false;
            long read = 0;
            int lastPercent = -1, n;
            char prev = '\0';
            while ((n = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    char c = buffer[i];
                    if (inComment)
                    {
                        if (prev == '*' && c == '/') { inComment = false; c = '\0'; }
                    }
                    else if (inString)
                    {
                        if (c != '\r' && c != '\n') { sb.Append(c); }
                        if (c == '\'') { inString = false; }
                    }
                    else if (c == '*' && prev == '/')
                    {
                        sb.Length--;
                        inComment = true;
                        c = '\0';
                    }
                    else if (c == ';')
                    {
                        var statement = sb.ToString().Trim();
                        sb.Clear();
                        if (statement == "DATA") { inData = true; }
                        else if (statement == "ENDSEC") { inData = false; }
                        else if (inData && statement.StartsWith("#")) { Record(statement, record); }
                        else if (!inData && statement.Length > 0 && statement != "HEADER" && !statement.EndsWith("ISO-10303-21"))
                        {
                            header(statement);
                        }
                    }
                    else if (c != '\r' && c != '\n')
                    {
                        if (c == '\'') { inString = true; }
                        sb.Append(c);
                    }
                    prev = c;
                }
                read += n;
                int percent = length > 0 ? (int)Math.Min(100, read * 100 / length) : 0;
                if (percent != lastPercent)
                {
                    progress?.Invoke(percent);
                    lastPercent = percent;
                }
            }
        }

        private static void Record(string statement, Action<int, string, string> record)
        {
            int eq = statement.IndexOf('=');
            if (eq < 0 || !int.TryParse(statement.Substring(1, eq - 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int label))
            {
                throw new InvalidDataException("Malformed STEP record: " + (statement.Length > 80 ? statement.Substring(0, 80) : statement));
            }
            var body = statement.Substring(eq + 1).Trim();
            int paren = body.IndexOf('(');
            // A complex instance "(IFCA(...)IFCB(...))" has no single type name; it is kept as text only.
            var type = paren > 0 ? body.Substring(0, paren).Trim().ToUpperInvariant() : string.Empty;
            record(label, type, body);
        }

        /// <summary>Parses the attribute list of a record body "TYPE(a,b,...)".</summary>
        public static object[] ParseArguments(string body)
        {
            int pos = body.IndexOf('(');
            if (pos < 0) { return new object[0]; }
            return ((List<object>)ParseValue(body, ref pos)).ToArray();
        }

        private static object ParseValue(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) { pos++; }
            if (pos >= s.Length) { throw new InvalidDataException("Unexpected end of STEP record"); }
            char c = s[pos];
            switch (c)
            {
                case '$':
                // The STEP unset marker $ and the derived-value marker * both give null here, so
                // the two cannot be told apart afterwards, although the standard gives them
                // different meanings.
                case '*': pos++; return null;
                case '#':
                    int start = ++pos;
                    while (pos < s.Length && char.IsDigit(s[pos])) { pos++; }
                    return new StepRef { Label = int.Parse(s.Substring(start, pos - start), CultureInfo.InvariantCulture) };
                case '\'':
                    var sb = new StringBuilder();
                    for (pos++; pos < s.Length; pos++)
                    {
                        if (s[pos] == '\'')
                        {
                            if (pos + 1 < s.Length && s[pos + 1] == '\'') { sb.Append('\''); pos++; }
                            else { pos++; break; }
                        }
                        else { sb.Append(s[pos]); }
                    }
                    return DecodeString(sb.ToString());
                // A binary value is returned as its hexadecimal text, including the leading digit
                // that STEP uses for the count of unused bits, rather than decoded into bits.
                case '"':
                    int end = s.IndexOf('"', pos + 1);
                    var binary = s.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                    return binary;
                case '.':
                    int close = s.IndexOf('.', pos + 1);
                    var name = s.Substring(pos + 1, close - pos - 1).Trim().ToUpperInvariant();
                    pos = close + 1;
                    return name == "T" ? true : name == "F" ? (object)false : new StepEnum { Name = name };
                case '(':
                    var list = new List<object>();
                    pos++;
                    while (true)
                    {
                        while (pos < s.Length && char.IsWhiteSpace(s[pos])) { pos++; }
                        if (s[pos] == ')') { pos++; return list; }
                        list.Add(ParseValue(s, ref pos));
                        while (pos < s.Length && char.IsWhiteSpace(s[pos])) { pos++; }
                        if (s[pos] == ',') { pos++; }
                    }
                default:
                    if (char.IsLetter(c))
                    {
                        int nameStart = pos;
                        while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_')) { pos++; }
                        var typeName = s.Substring(nameStart, pos - nameStart).ToUpperInvariant();
                        var inner = (List<object>)ParseValue(s, ref pos);
                        return new StepTyped { Type = typeName, Value = inner.Count == 1 ? inner[0] : inner };
                    }
                    int numStart = pos;
                    while (pos < s.Length && "+-.0123456789Ee".IndexOf(s[pos]) >= 0) { pos++; }
                    var number = s.Substring(numStart, pos - numStart);
                    if (number.Length == 0) { throw new InvalidDataException("Unexpected character '" + c + "' in STEP record"); }
                    if (number.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
                    {
                        return l;
                    }
                    return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Decodes the STEP string escapes (\\, \S\, \X\hh, \X2\...\X0\, \X4\...\X0\, \P.\ ignored). Unescaped text that
        /// came in as raw UTF-8 bytes (not allowed by the standard, but common) is decoded as UTF-8.
        /// </summary>
        public static string DecodeString(string s)
        {
            if (s.IndexOf('\\') < 0) { return RawToText(s); }
            var sb = new StringBuilder();
            var raw = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { raw.Append(s[i]); continue; }
                sb.Append(RawToText(raw.ToString()));
                raw.Clear();
                char k = char.ToUpperInvariant(s[i + 1]);
                if (k == '\\') { sb.Append('\\'); i++; }
                else if (k == 'S' && i + 3 < s.Length && s[i + 2] == '\\') { sb.Append((char)(s[i + 3] + 128)); i += 3; }
                else if (k == 'P' && i + 3 < s.Length && s[i + 3] == '\\') { i += 3; }
                else if (k == 'X' && i + 2 < s.Length && s[i + 2] == '\\' && i + 4 < s.Length)
                {
                    sb.Append((char)int.Parse(s.Substring(i + 3, 2), NumberStyles.HexNumber)); i += 4;
                }
                else if (k == 'X' && i + 3 < s.Length && (s[i + 2] == '2' || s[i + 2] == '4') && s[i + 3] == '\\')
                {
                    int width = s[i + 2] == '2' ? 4 : 8, end = s.IndexOf("\\X0\\", i + 4, StringComparison.OrdinalIgnoreCase);
                    if (end < 0) { sb.Append(s[i]); continue; }
                    for (int j = i + 4; j + width <= end; j += width)
                    {
                        int unit = int.Parse(s.Substring(j, width), NumberStyles.HexNumber);
                        sb.Append(width == 4 ? ((char)unit).ToString() : char.ConvertFromUtf32(unit));
                    }
                    i = end + 3;
                }
                else { sb.Append(s[i]); }
            }
            return sb.Append(RawToText(raw.ToString())).ToString();
        }

        private static string RawToText(string s)
        {
            bool high = false;
            foreach (char c in s)
            {
                if (c > 0xFF) { return s; }
                high |= c > 0x7F;
            }
            try
            {
                return high ? new UTF8Encoding(false, true).GetString(FileEncoding.GetBytes(s)) : s;
            }
            catch (DecoderFallbackException)
            {
                return s;
            }
        }
    }
}
