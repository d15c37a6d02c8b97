/*
 * Converts JSON text to Hashtable, ArrayList, double, string, bool and null, and back. Decoding is
 * recursive descent: one index, passed by ref, moves through the text as ParseValue calls itself
 * for nested items, Next skips whitespace and peeks, EndOfList consumes separators and ParseString
 * reads quoted text. Malformed input throws FormatException, which jsonDecode catches and turns
 * into null. Encoding walks the value recursively with a depth that WriteSeparator and WriteClose
 * use for commas, newlines and tab indentation.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace TelraTia.JsonUtilities
{
    /// <summary>
    /// JSON text to and from Hashtable (objects), ArrayList (arrays), double (every number),
    /// string, bool and null.
    /// </summary>
    public static class SolnoLin
    {
        /// <summary>
        /// Returns null when the text is not valid JSON.
        /// </summary>
        public static object
        jsonDecode(string aJson)
        {
            // A null text gives null without parsing; an empty or all-whitespace one reaches Next,
            // which throws, so it gives null too.
            if (aJson == null)
            {
                return null;
            }
            try
            {
                int index = 0;
                object value = ParseValue(aJson, ref index);
                SkipWhiteSpace(aJson, ref index);
                // The whole text must be one value: in "1 2" the first value parses, the index
                // stops at '2' rather than at the end, and the result is null.
                return index == aJson.Length ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a Hashtable (or any value the decoder gives back, other numbers, dictionaries
        /// and lists); aPretty puts each item on its own tab-indented line.
        /// </summary>
        public static string
        jsonEncode(object aValue, bool aPretty)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, aValue, aPretty, 0);
            return builder.ToString();
        }

        private static void
        WriteValue(StringBuilder aBuilder, object aValue, bool aPretty, int aDepth)
        {
            // Branch order matters: strings are enumerable and must be caught before the
            // IEnumerable case, dictionaries before lists because a Hashtable is also enumerable,
            // and enums before IConvertible, which would write their name.
            if (aValue == null)
            {
                aBuilder.Append("null");
            }
            else if (aValue is string text)
            {
                WriteString(aBuilder, text);
            }
            else if (aValue is bool flag)
            {
                aBuilder.Append(flag ? "true" : "false");
            }
            else if (aValue is IDictionary dictionary)
            {
                aBuilder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteSeparator(aBuilder, ref first, aPretty, aDepth + 1);
                    // Keys are written through ToString, so a non-string key such as the number 3
                    // becomes "3".
                    WriteString(aBuilder, entry.Key.ToString());
                    aBuilder.Append(aPretty ? ": " : ":");
                    WriteValue(aBuilder, entry.Value, aPretty, aDepth + 1);
                }
                // first still being true means there were no entries, which WriteClose uses to
                // keep "{}" on one line.
                WriteClose(aBuilder, '}', first, aPretty, aDepth);
            }
            else if (aValue is IEnumerable list)
            {
                aBuilder.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    WriteSeparator(aBuilder, ref first, aPretty, aDepth + 1);
                    WriteValue(aBuilder, item, aPretty, aDepth + 1);
                }
                WriteClose(aBuilder, ']', first, aPretty, aDepth);
            }
            else if (aValue is float single)
            {
                // Floats and doubles use the round-trip format with invariant culture, so the
                // decimal mark is '.' and decoding gives back the same value, as a double.
                aBuilder.Append(single.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (aValue is double number)
            {
                aBuilder.Append(number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (aValue is Enum)
            {
                // Enums are written as their underlying number, not their name.
                aBuilder.Append(Convert.ToInt64(aValue).ToString(CultureInfo.InvariantCulture));
            }
            else if (aValue is IConvertible convertible && convertible.GetTypeCode() >= TypeCode.SByte && convertible.GetTypeCode() <= TypeCode.Decimal)
            {
                // The type-code range covers the integer types, single, double and decimal; char,
                // DateTime and other values fall through to the quoted ToString text below.
                aBuilder.Append(convertible.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(aBuilder, aValue.ToString());
            }
        }

        private static void
        WriteSeparator(StringBuilder aBuilder, ref bool aFirst, bool aPretty, int aDepth)
        {
            if (!aFirst)
            {
                aBuilder.Append(',');
            }
            // The first item gets no comma but still gets the newline and indent; e.g. pretty
            // {"a":[1]} is written as {, newline, tab, "a": [, newline, two tabs, 1, newline, tab,
            // ], newline, }.
            aFirst = false;
            if (aPretty)
            {
                aBuilder.Append('\n').Append('\t', aDepth);
            }
        }

        private static void
        WriteClose(StringBuilder aBuilder, char aClose, bool aEmpty, bool aPretty, int aDepth)
        {
            // An empty container stays "{}" or "[]" with no line break; otherwise the closing
            // character goes on its own line at the parent's depth.
            if (aPretty && !aEmpty)
            {
                aBuilder.Append('\n').Append('\t', aDepth);
            }
            aBuilder.Append(aClose);
        }

        private static void
        WriteString(StringBuilder aBuilder, string aText)
        {
            aBuilder.Append('"');
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '"': aBuilder.Append("\\\""); break;
                    case '\\': aBuilder.Append("\\\\"); break;
                    case '\n': aBuilder.Append("\\n"); break;
                    case '\r': aBuilder.Append("\\r"); break;
                    case '\t': aBuilder.Append("\\t"); break;
                    case '\b': aBuilder.Append("\\b"); break;
                    case '\f': aBuilder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            aBuilder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            aBuilder.Append(c);
                        }
                        break;
                }
            }
            aBuilder.Append('"');
        }

        private static void
        SkipWhiteSpace(string aJson, ref int aIndex)
        {
            while (aIndex < aJson.Length && char.IsWhiteSpace(aJson[aIndex]))
            {
                aIndex++;
            }
        }

        private static char
        Next(string aJson, ref int aIndex)
        {
            SkipWhiteSpace(aJson, ref aIndex);
            if (aIndex >= aJson.Length)
            {
                throw new FormatException("Unexpected end of JSON");
            }
            return aJson[aIndex];
        }

        private static object
        ParseValue(string aJson, ref int aIndex)
        {
            char c = Next(aJson, ref aIndex);
            if (c == '{')
            {
                Hashtable table = new Hashtable();
                aIndex++;
                if (Next(aJson, ref aIndex) == '}')
                {
                    aIndex++;
                    return table;
                }
                while (true)
                {
                    if (Next(aJson, ref aIndex) != '"')
                    {
                        throw new FormatException("Expected a key");
                    }
                    string key = ParseString(aJson, ref aIndex);
                    if (Next(aJson, ref aIndex) != ':')
                    {
                        throw new FormatException("Expected ':'");
                    }
                    aIndex++;
                    // A repeated key keeps its last value, since the indexer overwrites the
                    // earlier one.
                    table[key] = ParseValue(aJson, ref aIndex);
                    if (EndOfList(aJson, ref aIndex, '}'))
                    {
                        return table;
                    }
                }
            }
            if (c == '[')
            {
                ArrayList list = new ArrayList();
                aIndex++;
                if (Next(aJson, ref aIndex) == ']')
                {
                    aIndex++;
                    return list;
                }
                while (true)
                {
                    // A trailing comma fails: in "[1,]" ParseValue meets ']', the number scan
                    // reads nothing and double.Parse of the empty text throws.
                    list.Add(ParseValue(aJson, ref aIndex));
                    if (EndOfList(aJson, ref aIndex, ']'))
                    {
                        return list;
                    }
                }
            }
            if (c == '"')
            {
                return ParseString(aJson, ref aIndex);
            }
            foreach (string word in new[] { "true", "false", "null" })
            {
                // Words match by prefix only: "nullx" reads null and leaves "x", which the caller
                // then rejects.
                if (string.CompareOrdinal(aJson, aIndex, word, 0, word.Length) == 0)
                {
                    aIndex += word.Length;
                    return word == "null" ? null : (object)(word == "true");
                }
            }
            int start = aIndex;
            // Any run of sign, digit, dot and exponent characters is taken and checked by
            // double.Parse alone: "1.5e3" gives 1500 and "1-2" throws; a character that starts no
            // value, such as 'x', gives an empty run and throws too.
            while (aIndex < aJson.Length && "+-.0123456789eE".IndexOf(aJson[aIndex]) >= 0)
            {
                aIndex++;
            }
            return double.Parse(aJson.Substring(start, aIndex - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// After an item: true at the closing character, false at a comma.
        /// </summary>
        private static bool
        EndOfList(string aJson, ref int aIndex, char aClose)
        {
            char c = Next(aJson, ref aIndex);
            // The character is consumed before the check, so on return the index is past the comma
            // or closing character.
            aIndex++;
            if (c == aClose)
            {
                return true;
            }
            if (c != ',')
            {
                throw new FormatException("Expected ',' or '" + aClose + "'");
            }
            return false;
        }

        private static string
        ParseString(string aJson, ref int aIndex)
        {
            StringBuilder builder = new StringBuilder();
            // Called with the index on the opening quote, which is skipped here; it returns with
            // the index past the closing quote.
            aIndex++;
            while (true)
            {
                if (aIndex >= aJson.Length)
                {
                    throw new FormatException("Unterminated string");
                }
                char c = aJson[aIndex++];
                if (c == '"')
                {
                    return builder.ToString();
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (aIndex >= aJson.Length)
                {
                    throw new FormatException("Unterminated string");
                }
                char escaped = aJson[aIndex++];
                switch (escaped)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        if (aIndex + 4 > aJson.Length)
                        {
                            throw new FormatException("Bad \\u escape");
                        }
                        builder.Append((char)int.Parse(aJson.Substring(aIndex, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        aIndex += 4;
                        break;
                    // Any other escaped character is kept as it is, which covers \", \\ and \/;
                    // e.g. \q gives q.
                    default: builder.Append(escaped); break;
                }
            }
        }
    }
}
