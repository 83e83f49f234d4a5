/*
 * Parses CSV text character by character in one pass, switching between quoted and unquoted
 * states, collecting fields into rows and tracking the widest row. A second pass copies the rows
 * into a rectangular array, filling short rows with empty strings.
 */
using System.Collections.Generic;
using System.Text;

namespace SelsaRio.Schlicht.Util
{
    /// <summary>
    /// Splits CSV text into a grid indexed [column, row]. Quoted fields may hold commas, line
    /// breaks and doubled quotes; empty lines are skipped and missing cells are empty strings.
    /// </summary>
    public static class CSVReader
    {
        public static string[,] SplitCsvGrid(string csvText)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int width = 0;

            // The loop runs one step past the end with a made-up newline, so the last row is
            // stored even when the text has no final line break.
            for (int i = 0; i <= csvText.Length; i++)
            {
                char c = i < csvText.Length ? csvText[i] : '\n';
                if (quoted)
                {
                    // Inside quotes, a doubled quote adds one quote and skips its partner; a
                    // single quote closes the quoted part.
                    if (c == '"' && i + 1 < csvText.Length && csvText[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else if (i < csvText.Length)
                        field.Append(c);
                    continue;
                }
                if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    // Only a row of one empty field, a blank line, is dropped; ",," keeps three
                    // empty cells.
                    if (row.Count > 1 || row[0].Length > 0)
                    {
                        rows.Add(row);
                        width = System.Math.Max(width, row.Count);
                    }
                    row = new List<string>();
                }
                else if (c != '\r')
                    field.Append(c);
            }

            // "a,b\nc" gives width 2 and 2 rows, with grid[1,1] empty; empty text gives a 0 by 0
            // grid.
            string[,] grid = new string[width, rows.Count];
            for (int y = 0; y < rows.Count; y++)
                for (int x = 0; x < width; x++)
                    grid[x, y] = x < rows[y].Count ? rows[y][x] : string.Empty;
            return grid;
        }
    }
}
