/*
 * Parses a fixed-width text log, whose table starts after an exact HEADER line, into a Table.
 * Check tells the caller whether the file contains the header. LoadTable counts the headers,
 * reopens the file, skips to the last header and turns each following line into a row until a
 * short or malformed line ends the table. Block counts and positions are multiplied by SECTOR_SIZE
 * to get bytes, times are stored in microseconds, and Table.Update runs once at the end.
 */
using System;
using System.IO;

namespace FileProfileAnalyzer
{
    class XBOX360ProfileLoader
    {
        public static string HEADER = "Time (ms) Operation  Seek(us)  Read(us)  Lyr Start LBA   #Blocks Actual(us)    File(s) Accessed";
        /// <summary>
        /// Bytes per block; for example, a block count of 16 becomes 32,768 bytes.
        /// </summary>
        public const long SECTOR_SIZE = 2048;
        
        /// <summary>
        /// Uses the same scan as PRODGProfileLoader.Check: true at the first exact header line,
        /// false at end of file, and I/O errors rethrown.
        /// </summary>
        public static bool Check(string filename)
        {
            string line = string.Empty;

            try
            {
                using (FileStream inputFile = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using(StreamReader inputStream = new StreamReader(inputFile))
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
            catch(Exception e)
            {
                throw e;
            }

            return false;
        }

        public static Table LoadTable(string filename)
        {
            Table table = new Table();

            try
            {
                string line;
                // Headers are counted first so the second pass can stop after the last one and
                // read only the final session in the file.
                int headerCount = 0;
                 
                // Count occurances of the XBOX360-header
                using (FileStream inputFile = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader inputStream = new StreamReader(inputFile))
                    {
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            if (line == HEADER)
                            {
                                headerCount ++;
                            }
                        }
                    }
                }

                // Read last header + profile data
                using (FileStream inputFile = new FileStream(filename, FileMode.Open, FileAccess.Read))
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

                                if (headerCount == 0)
                                {
                                    break;
                                }
                            }
                        }
                        
                        // Read the profile data
                        while (inputStream.EndOfStream == false)
                        {
                            line = inputStream.ReadLine();
                            
                            // A line shorter than 80 characters ends the table, so a blank line
                            // stops it too, and nothing after that line is read.
                            if (line.Length < 80)
                            {
                                break;
                            }

                            try
                            {
                                
                                Table.Row row = new Table.Row();

                                string stime = line.Substring(0, 9);
                                // The first column is in milliseconds; multiplying by 1000 gives
                                // microseconds like the other time columns, so 1234 becomes
                                // 1,234,000.
                                row.SetInt64(Table.Row.TIME_INDEX, Int64.Parse(stime) * 1000);

                                string seek = line.Substring(22, 7);
                                row.SetInt64(Table.Row.SEEK_TIME_INDEX, Int64.Parse(seek));

                                string read = line.Substring(32, 7);
                                row.SetInt64(Table.Row.READ_TIME_INDEX, Int64.Parse(read));

                                string layer = line.Substring(42, 1);
                                row.SetInt64(Table.Row.LAYER_INDEX, Int64.Parse(layer));

                                // Turns the start position in blocks into a byte offset; for
                                // example, 100 becomes 204,800.
                                long pos = Table.Row.Int64FromString(line.Substring(46, 7).Trim());
                                pos *= SECTOR_SIZE;
                                row.SetInt64(Table.Row.LOCATION_INDEX, pos);

                                string size = line.Substring(56, 9).Trim();
                                // Converts the block count to bytes as text, which is then parsed
                                // back into a number for the row.
                                size = (Int64.Parse(size) * SECTOR_SIZE).ToString();
                                row.SetInt64(Table.Row.READ_SIZE_INDEX, Int64.Parse(size));

                                string actual = line.Substring(66, 8).Trim();

                                // A blank Actual column is stored as 0 rather than failing to
                                // parse.
                                if (actual == string.Empty)
                                {
                                    actual = "0";
                                }

                                row.SetInt64(Table.Row.ACTUAL_TIME_INDEX, Int64.Parse(actual));

                                // Everything from column 79 to the end of the line, untrimmed,
                                // becomes the file text.
                                string filenames = line.Substring(79);
                                row.SetString(Table.Row.FILE_INDEX, filenames);

                                table.Rows.Add(row);
                            }
                            catch (FormatException)
                            {
                                // A malformed line ends parsing, and rows already added are kept.
                                break;
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                    }
                }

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
