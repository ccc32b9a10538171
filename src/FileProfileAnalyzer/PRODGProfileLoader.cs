/*
 * Reads a fixed-width text log of timed file operations and turns it into a Table of rows. Check
 * scans for an exact copy of HEADER so a caller can choose this loader. LoadTable then reads only
 * the lines after the last such header. The Get helpers cut each line into columns at fixed
 * character offsets. Times become microseconds since midnight, and a row's durations are the gap
 * to the next collected line. Only READ and SEEK lines become rows, and Table.Update runs once
 * after every row has been added.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FileProfileAnalyzer
{
    public class PRODGProfileLoader
    {
        /// <summary>
        /// A line must match this string character for character, trailing spaces included, because
        /// both Check and LoadTable compare whole lines with ==; the same header with different
        /// padding is not recognised.
        /// </summary>
        public static string HEADER = "Time           File                                                        Action      Result   Parameters                                                                                                                                                ";

        /// <summary>
        /// Returns true at the first line that equals HEADER and false after reading the whole file
        /// without a match. Errors from opening or reading the file are rethrown to the caller.
        /// </summary>
        public static bool Check(string fileName)
        {
            string line = string.Empty;

            try
            {
                using (FileStream inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader inputStream = new StreamReader(inputFile))
                    {
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            if (line == HEADER)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return false;
        }

        // Time of the line in microseconds
        private static long GetTime(string line)
        {
            // The first 12 characters hold a time of day, and the date part that DateTime.Parse
            // fills in is dropped. For example 00:01:02.500 gives (0 + 60000 + 2000 + 500) * 1000
            // = 62,500,000. Text that does not parse throws FormatException, which ends the row
            // loop in LoadTable.
            string stime = line.Substring(0, 12);
            DateTime dateTime = DateTime.Parse(stime);
            long time = (dateTime.Hour * 3600000L + dateTime.Minute * 60000L + dateTime.Second * 1000L + dateTime.Millisecond) * 1000L;
            return time;
        }

        private static string GetFile(string line)
        {
            // The file column covers characters 15 to 74; right padding is trimmed and leading
            // spaces are kept.
            string file = line.Substring(15, 60);
            file = file.TrimEnd();
            return file;
        }

        private static string GetAction(string line)
        {
            // The action column covers characters 75 to 84; it is trimmed so LoadTable can compare
            // it with READ and SEEK.
            string action = line.Substring(75, 10);
            action = action.TrimEnd();
            return action;
        }

        private static string GetResult(string line)
        {
            string result = line.Substring(87, 6);
            result = result.TrimEnd();
            return result;
        }

        private static string GetParameters(string line)
        {
            // Everything from character 96 to the end of the line, untrimmed.
            string parameters = line.Substring(96);
            return parameters;
        }

        private static long GetReadBytes(string line)
        {
            string parameters = GetParameters(line);
            // The default of "0" makes a line without the key report zero bytes.
            string bytes = "0";
            string key = "bytes read = ";
            int index = parameters.IndexOf(key);
            if (index != -1)
            {
                // Takes the text after the key up to the next comma, so "bytes read = 4096, pos =
                // 8" gives "4096"; with no comma the rest of the line is used. A non-numeric value
                // makes long.Parse throw FormatException.
                bytes = parameters.Substring(index + key.Length);
                int comma = bytes.IndexOf(',');
                if (comma != -1)
                {
                    bytes = bytes.Substring(0, comma);
                }
            }
            return long.Parse(bytes);
        }

        private static long GetDeltaTime(List<string> lines, int i)
        {
            long timeA = GetTime(lines[i]);
            long timeB = timeA;
            // The last line has no successor, so timeB stays equal to timeA and the delta is 0.
            // The delta is measured to the next collected line whatever its action, so time spent
            // on skipped actions is charged to the line before them.
            if (i < lines.Count - 1)
            {
                timeB = GetTime(lines[i + 1]);
            }
            long delta = timeB - timeA;
            return delta;
        }

        public static Table LoadTable(string fileName)
        {
            Table table = new Table();

            try
            {
                string line;
                // Headers are counted first so the second pass can stop at the last one; a file
                // that logs several sessions yields only the final session.
                int headerCount = 0;

                // Count occurances of the header
                using (FileStream inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader inputStream = new StreamReader(inputFile))
                    {
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            if (line == HEADER)
                            {
                                headerCount++;
                            }
                        }
                    }
                }

                // Read last header + profile data
                using (FileStream inputFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader inputStream = new StreamReader(inputFile))
                    {
                        // Determine start of last profile data
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            if (line == HEADER)
                            {
                                headerCount--;

                                // Reading stops right after the last header. If the file has no
                                // header, this loop reads to the end and no rows are produced.
                                if (headerCount == 0)
                                {
                                    break;
                                }
                            }
                        }

                        // Collect the profile lines
                        List<string> lines = new List<string>();
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            // Lines of 10 characters or fewer, such as blank lines, are left out,
                            // so they also never act as the next line when a duration is measured.
                            if (line.Length > 10)
                            {
                                lines.Add(line);
                            }
                        }

                        // Read the profile data
                        for (int i = 0; i < lines.Count; i++)
                        {
                            try
                            {
                                string current = lines[i];
                                Table.Row row = new Table.Row();

                                long time = GetTime(current);
                                row.SetInt64(Table.Row.TIME_INDEX, time);

                                string file = GetFile(current);
                                row.SetString(Table.Row.FILE_INDEX, file);

                                string action = GetAction(current);

                                // The ACTUAL, READ and SEEK times all take this same delta to the
                                // next line.
                                long actual = GetDeltaTime(lines, i);
                                row.SetInt64(Table.Row.ACTUAL_TIME_INDEX, actual);

                                // Other actions get no row, but they keep their place in lines and
                                // still end the interval of the row before them.
                                if (action == "READ")
                                {
                                    row.SetInt64(Table.Row.READ_SIZE_INDEX, GetReadBytes(current));
                                    long read = GetDeltaTime(lines, i);
                                    row.SetInt64(Table.Row.READ_TIME_INDEX, read);
                                    table.Rows.Add(row);
                                }
                                else if (action == "SEEK")
                                {
                                    long seek = GetDeltaTime(lines, i);
                                    row.SetInt64(Table.Row.SEEK_TIME_INDEX, seek);
                                    table.Rows.Add(row);
                                }
                            }
                            catch (FormatException)
                            {
                                // A malformed line ends parsing, and rows already added are kept.
                                // GetDeltaTime also parses lines[i + 1], so a bad next line stops
                                // the loop before the current row is added.
                                break;
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                    }
                }

                // Runs once, after the last row has been added.
                table.Update();

                return table;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
