/*
 * Parses comma-separated text into a fixed-width table of strings, stored as one flat row-major
 * array, and reads that text from a string, stream, file path or Unity TextAsset. Every read path
 * ends in TryParse. TryParse walks the text one character at a time, handles quoted fields with
 * doubled quotes, and forces each row to exactly the requested column count by padding or dropping
 * fields. The column count comes from the caller or from the first line of a TextAsset, and
 * callers take views of the result with Slice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Csv
{
    public int NRow { get; private set; }
    public int NColumn { get; private set; }

    private readonly string[] _Fields;

    const int DEFAULT_RESERVED_ENTRIES = 70; // per record
    const int DEFAULT_RESERVED_CHARS = 1000; // reserve 1000 chars

    public Csv(int ncol, string[] fields)
    {
        if (ncol == 0)
        {
            NRow = 0;
            NColumn = 0;
            _Fields = null;
            return;
        }
        // Integer division; TryParse keeps the array a whole number of rows, so nothing is lost
        // there.
        NRow = fields.Length / ncol;
        NColumn = ncol;
        _Fields = fields;
    }

    public CsvSlice Slice()
    {
        return new CsvSlice(this);
    }

    public CsvSlice Slice(int baseCol, int ncol, int baseRow, int nrow)
    {
        return new CsvSlice(this, baseRow, nrow, baseCol, ncol);
    }

    /// <summary>
    /// Row-major lookup: with 3 columns, row 2 column 1 is element 7.
    /// </summary>
    internal string this[int row, int col] => _Fields[row * NColumn + col];


    private static void _PadEmpty(in int actual, in int expected, ref List<string> fields)
    {
        // Short rows get empty strings appended and long rows lose their trailing extras; with
        // ncol 3, a row of 5 fields drops its last 2.
        int difference = actual - expected;
        if (difference == 0)
        {
            return;
        }
        if (difference < 0)
        {
            fields.AddRange(Enumerable.Repeat(string.Empty, -difference));
        }
        else
        {
            fields.RemoveRange(fields.Count - difference, difference);
        }
    }

    public static bool TryParse(string content, int ncol, out Csv csv)
    {
        // Stripping the ends means a final newline adds no empty row, while a blank line inside
        // the text still becomes a row of empty strings.
        content = content.Trim('\r','\n');
        if (ncol == 0)
        {
            csv = new Csv(0, new string[0]);
            return string.IsNullOrEmpty(content);
        }

        csv = null;

        var fields = new List<string>(DEFAULT_RESERVED_ENTRIES * ncol);
        var temp = new System.Text.StringBuilder(DEFAULT_RESERVED_CHARS);

        int curCol = 0;
        // Starting as a newline makes the first character count as the start of a field.
        char last = '\n';
        for (int i = 0; i < content.Length; ++i)
        {
            char cur = content[i];

            switch (cur)
            {
                case '"':
                    // A quote is accepted only at the start of a field; anywhere else the whole
                    // parse fails.
                    if (last is ',' or '\n')
                    {
                        bool closed = false;
                        while (!closed && i < content.Length)
                        {
                            var endIndex = content.IndexOf('"', ++i);
                            if (endIndex < 0)
                            {
                                // CSV is broken. 
                                return false;
                            }
                            // Text between the quotes is copied verbatim, including commas and
                            // line breaks.
                            temp.Append(content, i, endIndex - i);

                            const int afterwardIndex = 1;
                            var afterward = endIndex + afterwardIndex;
                            // A closing quote at the very end of the text finishes the last field
                            // and builds the table here.
                            if (afterward == content.Length)
                            {
                                fields.Add(temp.ToString());
                                if (++curCol != ncol)
                                {
                                    _PadEmpty(curCol, ncol, ref fields);
                                }
                                csv = new Csv(ncol, fields.ToArray());
                                return true;
                            }
                            switch (content[afterward])
                            {
                                // In case of '""'
                                case '"':
                                    // For a doubled quote one quote is kept and the search resumes
                                    // after the second one, so the field "a""b" yields a"b.
                                    temp.Append('"');
                                    i = afterward;
                                    break;

                                // In case of '","'
                                case ',':
                                case '\n':
                                case '\r':
                                    // Leaving i on the closing quote lets the outer loop's
                                    // increment land on the delimiter, which the outer switch then
                                    // handles as usual.
                                    i = endIndex;
                                    closed = true;
                                    break;

                                default:
                                    // CSV is broken. 
                                    return false;
                            }

                        }
                        break;
                    }
                    else
                    {
                        // CSV is broken
                        return false;
                    }

                case ',':
                    fields.Add(temp.ToString());
                    // Only the column counter moves here; padding or trimming of extra columns
                    // waits for the line end.
                    temp.Length = 0;
                    ++curCol;
                    break;

                case '\n':
                    fields.Add(temp.ToString());
                    temp.Length = 0;
                    if (++curCol != ncol)
                    {
                        _PadEmpty(curCol, ncol, ref fields);
                    }
                    curCol = 0;
                    break;

                // Carriage returns outside quotes are ignored, so CRLF and LF text parse the same.
                case '\r':
                    break;

                default:
                    temp.Append(cur);
                    break;
            }
            last = cur;
        }
        fields.Add(temp.ToString());
        if (++curCol != ncol)
        {
            _PadEmpty(curCol, ncol, ref fields);
        }

        csv = new Csv(ncol, fields.ToArray());
        return true;
    }

    public static bool TryReadFromStream(StreamReader stream, int ncol, out Csv csv)
    {
        try
        {
            return TryParse(stream.ReadToEnd(), ncol, out csv);
        }
        catch (IOException e)
        {
            Debug.Log("Unable to read CSV from stream: " + e.Message);
            csv = null;
            return false;
        }
    }

    public static bool TryReadFromFile(string path, int ncol, out Csv csv)
    {
        try
        {
            using (var stream = File.OpenText(path))
            {
                return Csv.TryReadFromStream(stream, ncol, out csv);
            }
        }
        catch (IOException e)
        {
            Debug.Log("Unable to open CSV: " + path + e.Message);
            csv = null;
            return false;
        }
    }

    public static bool TryReadFromFile(TextAsset textAsset, int ncol, out Csv csv)
    {
        try
        {
            // The asset text is written into a memory stream and read back, so it goes through the
            // same stream path as a file.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(textAsset.text);
            writer.Flush();
            stream.Position = 0;

            return TryReadFromStream(new StreamReader(stream), ncol, out csv);
        }
        catch (IOException)
        {
            Debug.Log("Unable to open CSV");
            csv = null;
            return false;
        }
    }


    public enum Options { None }
    public const char CommaHeaderSeparator = ',';

    /// <summary>
    /// Reads a table as wide as its comma-separated header line.
    /// </summary>
    public static bool TryReadFromFile(TextAsset textAsset, char headerSeparator, out Csv csv) => TryReadFromFile(textAsset, TryReadNofCol(textAsset, headerSeparator), out csv);
    /// <summary>
    /// The options value is not consulted, and the header is always counted with a comma.
    /// </summary>
    public static bool TryReadFromFile(TextAsset textAsset, Options options, out Csv csv) => TryReadFromFile(textAsset, CommaHeaderSeparator, out csv);

    public static int TryReadNofCol(TextAsset textAsset, char seperator = CommaHeaderSeparator)
    {
        string lines = textAsset.text;
        // Splits on the newline character and counts the separator-split pieces of the first line,
        // so a header "key,en,fr" gives 3. The header stays as row 0 of the parsed table, and the
        // body is still split on commas.
        string[] rows = lines.Split("\n"[0]);
        int nColumn = rows[0].Split(seperator).Length;
        return nColumn;
    }
}
