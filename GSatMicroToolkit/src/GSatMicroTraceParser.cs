// Turns the trace lines the device prints into ParsedTraceData records.
//
// Line format, one trace per line:
//     CLASS:SUBCLASS field, field, ...
// - CLASS and SUBCLASS are 1 to 3 capital letters. SUBCLASS may be empty ("U: ..."), which gives
//   a null Subclass. The fields, if any, follow after white space.
// - Fields are separated by a comma followed by white space.
// - A field is name=value, a bare name (value ""), or a lone value (null name). A name starts
//   with a letter or '_' and holds letters, digits and '_'; a field that is not such a name and
//   has no '=' is a lone value.
// - A value is bare, running up to the next ", " or the line end (so satellite values such as
//   45,30,42,0 keep their inner commas), or double-quoted, running up to the next quote that is
//   followed by ", " or the line end; the outer quotes are removed.
// - Decimal numbers use '.'.
// Lines that are not traces (white space around a line aside) give no record, and neither does
// text after the last line break (a partial line).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WELLANO.GSatMircoTraceParser
{
    /// <summary>
    /// One field of a trace: Name is null for a lone value; Value is always a non-null string.
    /// </summary>
    public struct ParsedTraceField
    {
        public string Name;
        public object Value;
    }

    /// <summary>
    /// One trace line: its class, its subclass (null when empty) and its fields (never null).
    /// </summary>
    public struct ParsedTraceData
    {
        public string Class;
        public string Subclass;
        public ParsedTraceField[] Fields;
    }

    public static class GSatMicroTraceParser
    {
        static readonly Regex TraceLine = new Regex(@"^([A-Z]{1,3}):([A-Z]{0,3})(?:\s+(.*))?$");
        static readonly Regex Field = new Regex(@"\G(?:([A-Za-z_]\w*)=)?(?:""(.*?)""(?=,\s|$)|(.*?)(?=,\s|$))(?:,\s+|$)");
        static readonly Regex BareName = new Regex(@"^[A-Za-z_]\w*$");

        /// <summary>
        /// Parses every complete line of the text and returns one record per trace line.
        /// </summary>
        public static ParsedTraceData[] ParseTraceString(string text)
        {
            var records = new List<ParsedTraceData>();
            string[] lines = text.Split('\n');
            // The last piece follows the last line break, so it is a partial line or empty.
            for (int i = 0; i < lines.Length - 1; i++)
            {
                Match line = TraceLine.Match(lines[i].Trim());
                if (!line.Success)
                    continue;

                var fields = new List<ParsedTraceField>();
                string body = line.Groups[3].Value;
                for (Match m = Field.Match(body); m.Success && body.Length > 0; m = m.NextMatch())
                {
                    string name = m.Groups[1].Success ? m.Groups[1].Value : null;
                    bool quoted = m.Groups[2].Success;
                    string value = quoted ? m.Groups[2].Value : m.Groups[3].Value;
                    if (name == null && !quoted && BareName.IsMatch(value))
                    {
                        name = value;
                        value = "";
                    }
                    fields.Add(new ParsedTraceField { Name = name, Value = value });
                    if (m.Index + m.Length == body.Length)
                        break;
                }

                records.Add(new ParsedTraceData
                {
                    Class = line.Groups[1].Value,
                    Subclass = line.Groups[2].Value.Length > 0 ? line.Groups[2].Value : null,
                    Fields = fields.ToArray()
                });
            }
            return records.ToArray();
        }
    }
}
