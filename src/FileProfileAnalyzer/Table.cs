/*
 * Holds a list of file-access event rows and derives statistics from them, for display in a
 * Windows Forms list and for XML storage. Each Row keeps its 24 columns as strings and parses or
 * formats numbers on every access. FromXmlNode reads the raw columns and then calls Update, which
 * rebases times and fills the delay, idle, throughput and seek-split columns from them. Split,
 * GetPerPathTables and Merge regroup rows by reference into new tables without calling Update.
 * CalculateDuplicateInfo builds byte ranges from a single file's rows to measure how much of them
 * overlaps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.IO;

namespace FileProfileAnalyzer
{
    public class Table
    {
        /// <summary>
        /// Chooses whether CreateIntervals measures each row's range with the read size column or
        /// the write size column.
        /// </summary>
        public enum CalculateDuplicateInfoType
        {
            Read,
            Write,
        }
        
        /// <summary>
        /// Selects which time, size and throughput column triple UpdateThroughput works on.
        /// </summary>
        private enum UpdateThroughputType
        {
            Read,
            Write,
        }

        /// <summary>
        /// Concatenates the rows of every table in list order into a new table. The Row objects are
        /// shared, not copied, so a change to a row shows in both tables. Update is not called, so
        /// derived columns keep the values computed in their source tables.
        /// </summary>
        public static Table Merge(List<Table> tables)
        {
            Table result = new Table();

            foreach (Table table in tables)
            {
                foreach (Row row in table.Rows)
                {
                    result.Rows.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Scans every row for the earliest start and the latest start-plus-actual-time. On an
        /// empty table the outputs stay at long.MaxValue and long.MinValue, which callers must
        /// treat as "no range".
        /// </summary>
        public void GetTimeRange(out long startTime, out long endTime)
        {
            startTime = long.MaxValue;
            endTime = long.MinValue;

            foreach (Row row in Rows)
            {
                long thisStartTime = row.GetInt64(Row.TIME_INDEX);
                long thisActualTime = row.GetInt64(Row.ACTUAL_TIME_INDEX);
                // A row's end is its start plus its actual time. For example, start 1000 and
                // actual 250 give end 1250, even when a later row starts sooner.
                long thisEndTime = thisStartTime + thisActualTime;

                if (thisStartTime < startTime)
                {
                    startTime = thisStartTime;
                }

                if (thisEndTime > endTime)
                {
                    endTime = thisEndTime;
                }
            }
        }
        
        /// <summary>
        /// Picks the unit by strict comparison, so 1,048,576 bytes shows as "1024.00 KB" and 1,536
        /// bytes as "1.50 KB". The number is formatted with the current culture's decimal
        /// separator.
        /// </summary>
        private string FormatBytes(long bytes)
        {
            string result = string.Empty;
            
            // Values up to 1024 bytes are written as a plain integer with " bytes".
            if (bytes > 1024 * 1024)    // mega bytes
            {
                result += (string.Format("{0:F2}", bytes / (1024.0 * 1024.0)));
                result += " MB";
            }
            else if (bytes > 1024)
            {
                result += (string.Format("{0:F2}", bytes/1024.0));
                result += " KB";
            }
            else
            {
                result += bytes;
                result += " bytes";
            }

            return result;
        }


        /// <summary>
        /// Builds one line per total: times are summed columns divided by 1000 with integer
        /// truncation and labelled ms, so time columns are treated as microseconds; sizes go
        /// through FormatBytes. An empty table returns an empty string rather than a block of
        /// zeros.
        /// </summary>
        public string CreateTotalsSummaryString()
        {
            string result = string.Empty;

            if (Rows.Count == 0)
            {
                return result;
            }

            long startTime, endTime;
            // The time range is computed but not used in the text below.
            GetTimeRange(out startTime, out endTime);
            long seekTime = SumColumn(Row.SEEK_TIME_INDEX);
            long interSeekTime =SumColumn(Row.INTER_SEEK_TIME_INDEX);
            long intraSeekTime = SumColumn(Row.INTRA_SEEK_TIME_INDEX);
            long readTime = SumColumn(Row.READ_TIME_INDEX);
            long writeTime = SumColumn(Row.WRITE_TIME_INDEX);
            long actualTime = SumColumn(Row.ACTUAL_TIME_INDEX);
            long delayTime = SumColumn(Row.DELAY_TIME_INDEX);
            long idleTime = SumColumn(Row.IDLE_TIME_INDEX);
            long read = SumColumn(Row.READ_SIZE_INDEX);
            long write = SumColumn(Row.WRITE_SIZE_INDEX);
            long duplicateRead = SumColumn(Row.READ_DUPLICATE_INDEX);
            long duplicateWrite = SumColumn(Row.WRITE_DUPLICATE_INDEX);

            result += "Total time = ";
            // Total time adds busy time and the idle gaps between rows. For example, actual
            // 3,500,000 and idle 1,200,000 give "4,700 ms", grouped by Int64ToString.
            result += Row.Int64ToString((actualTime + idleTime) / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Seek time = ";
            result += Row.Int64ToString(seekTime/1000);
            result += " ms";
            result += Environment.NewLine;

            result += "  inter file = ";
            result += Row.Int64ToString(interSeekTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "  intra file = ";
            result += Row.Int64ToString(intraSeekTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Read time = ";
            result += Row.Int64ToString(readTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Write time = ";
            result += Row.Int64ToString(writeTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Actual time = ";
            result += Row.Int64ToString(actualTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Delay time = ";
            result += Row.Int64ToString(delayTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Idle time = ";
            result += Row.Int64ToString(idleTime / 1000);
            result += " ms";
            result += Environment.NewLine;

            result += "Read = " + FormatBytes(read) + Environment.NewLine;
            result += "Write = " + FormatBytes(write) + Environment.NewLine;
            result += "Duplicate read = " + FormatBytes(duplicateRead) + Environment.NewLine;
            result += "Duplicate write = " + FormatBytes(duplicateWrite) + Environment.NewLine;

            return result;
        }

        /// <summary>
        /// Finds the row whose span contains the given time, where a row's span runs from its own
        /// time to the next row's time. Both ends are inclusive, so a time equal to the next row's
        /// start returns the earlier row. Returns null for an empty table, or a time before the
        /// first row or after the last row's end.
        /// </summary>
        public Row GetRowOnTime(long time) 
        {
            // iterate manually since the idle events don't have a time (they have the time before idle)
            for (int rowIndex = 0; rowIndex < mRows.Count; rowIndex++)
            {
                Row row1 = mRows[rowIndex];
                long time1 = row1.GetInt64(Row.TIME_INDEX);
                long time2;

                if (rowIndex < (mRows.Count - 1))
                {
                    Row row2 = mRows[rowIndex + 1];
                    time2 = row2.GetInt64(Row.TIME_INDEX);
                }
                else
                {
                    // The last row has no successor, so its span ends at its own time plus its
                    // actual time.
                    time2 = time1 + row1.GetInt64(Row.ACTUAL_TIME_INDEX);
                }

                // With row times 0, 100, 300 and the last actual time 50, a query of 320 matches
                // neither test and returns null, while 100 returns the first row.
                if (time >= time1 && time <= time2)
                {
                    return row1;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Collects the distinct values of one column in order of first appearance. The linear
        /// search over the result makes this quadratic in the number of distinct values. Comparison
        /// is exact string equality, so null and empty count as different values.
        /// </summary>
        public List<string> GetUniqueStrings(int column)
        {
            List<string> result = new List<string>();

            foreach (Row row in mRows)
            {
                string text = row.GetString(column);
                int found = -1;

                // Linear search of the values kept so far; found stays -1 when the text is new.
                for (int i = 0; i < result.Count; i++)
                {
                    string s = result[i];

                    if (s == text)
                    {
                        found = i;
                        break;
                    }
                }

                if (found == -1)    // not found
                {
                    result.Add(text);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Groups rows by their device, archive and file triple, comparing each row with the first
        /// row of every existing group. Groups appear in order of first occurrence and keep the
        /// rows' relative order. Rows are shared with this table, not copied.
        /// </summary>
        public List<Table> GetPerPathTables()
        {
            List<Table> result = new List<Table>();

            foreach (Row row in Rows)
            {
                bool found = false;

                // Every group holds at least one row, so Rows[0] always exists here.
                foreach(Table table in result)
                {
                    // check if we already have this path

                    if (table.Rows[0].GetString(Row.DEVICE_INDEX) == row.GetString(Row.DEVICE_INDEX)
                        && table.Rows[0].GetString(Row.ARCHIVE_INDEX) == row.GetString(Row.ARCHIVE_INDEX)
                        && table.Rows[0].GetString(Row.FILE_INDEX) == row.GetString(Row.FILE_INDEX))
                    {
                        table.Rows.Add(row);
                        found = true;
                    }
                }

                if (!found)
                {
                    Table newTable = new Table();
                    newTable.Rows.Add(row);
                    result.Add(newTable);
                }
            }

            return result;
        }

        // splits the 'this' table into several tables using the given column as identifier
        public List<Table> Split(int column)
        {
            // Groups appear in order of first appearance of their tag, and each row keeps its
            // relative order within its group.
            List<Table> result = new List<Table>();

            foreach (Row row in mRows)
            {
                string tag = row.GetString(column);
                int found = -1;
                
                for (int i = 0; i < result.Count; i++) 
                {
                    string s = result[i].Rows[0].GetString(column);

                    // Null and empty tags are treated as the same group here, unlike the plain
                    // equality used by GetUniqueStrings.
                    if (s == tag
                        || (string.IsNullOrEmpty(s) && string.IsNullOrEmpty(tag)))
                    {
                        found = i;
                        break;
                    }
                }
                
                if (found != -1)
                {
                    result[found].mRows.Add(row);
                }
                else
                {
                    Table newTable = new Table();
                    result.Add(newTable);
                    newTable.Rows.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns long.MinValue for an empty table, so callers must check Rows.Count before using
        /// the value.
        /// </summary>
        public long MaxColumn(int column)
        {
            long result = long.MinValue;
            
            foreach (Row row in mRows)
            {
                result = Math.Max(result, row.GetInt64(column));
            }

            return result;
        }

        /// <summary>
        /// Returns long.MaxValue for an empty table.
        /// </summary>
        public long MinColumn(int column)
        {
            long result = long.MaxValue;

            foreach (Row row in mRows)
            {
                result = Math.Min(result, row.GetInt64(column));
            }

            return result;
        }

        /// <summary>
        /// Adds the parsed value of the column over all rows; an empty table gives 0. The long sum
        /// is unchecked, so it wraps silently on overflow.
        /// </summary>
        public long SumColumn(int column)
        {
            long result = 0;
            
            foreach (Row row in mRows)
            {
                result += row.GetInt64(column);
            }

            return result;
        }

        /// <summary>
        /// Replaces the table's contents with the rows under a "Table" element, then runs Update to
        /// fill the derived columns. The child elements' names are not checked, but every child
        /// node must be an element. Attributes that are absent leave the Row constructor's
        /// defaults: empty for the text columns and 0 for the numbers. Numeric attributes go
        /// through Int64FromString, so grouped values such as "1,024" are accepted as well as plain
        /// ones.
        /// </summary>
        public void FromXmlNode(XmlNode root)
        {
            // Existing rows are discarded before parsing, so an exception part way through leaves
            // only the rows read so far.
            mRows.Clear();

            XmlElement rootElement = root as XmlElement;

            if (rootElement.Name != "Table")
            {
                throw new XmlException("Invalid XML");
            }

            // Whitespace or comment nodes under Table are not elements and trigger the exception
            // below.
            foreach (XmlNode rowNode in rootElement.ChildNodes)
            {
                XmlElement rowElement = rowNode as XmlElement;

                if (rowElement == null)
                {
                    throw new System.IO.InvalidDataException("Invalid XML data");
                }

                Row row = new Row();

                XmlAttribute type = rowElement.GetAttributeNode("Type");

                if (type != null)
                {
                    row.SetInt64(Row.TYPE_INDEX, Row.Int64FromString(type.Value));
                }

                XmlAttribute tag = rowElement.GetAttributeNode("Tag");

                if (tag != null)
                {
                    row.SetString(Row.TAG_INDEX, tag.Value);
                }

                XmlAttribute device = rowElement.GetAttributeNode("Device");

                if (device != null)
                {
                    row.SetString(Row.DEVICE_INDEX, device.Value);
                }

                XmlAttribute archive = rowElement.GetAttributeNode("Archive");

                if (archive != null)
                {
                    row.SetString(Row.ARCHIVE_INDEX, archive.Value);
                }

                XmlAttribute file = rowElement.GetAttributeNode("File");

                if (file != null)
                {
                    row.SetString(Row.FILE_INDEX, file.Value);
                }

                XmlAttribute time = rowElement.GetAttributeNode("Time");

                if (time != null)
                {
                    row.SetInt64(Row.TIME_INDEX, Row.Int64FromString(time.Value));
                }

                XmlAttribute seekTime = rowElement.GetAttributeNode("SeekTime");

                if (seekTime != null)
                {
                    row.SetInt64(Row.SEEK_TIME_INDEX, Row.Int64FromString(seekTime.Value));
                }

                XmlAttribute readTime = rowElement.GetAttributeNode("ReadTime");

                if (readTime != null)
                {
                    row.SetInt64(Row.READ_TIME_INDEX, Row.Int64FromString(readTime.Value));
                }

                XmlAttribute writeTime = rowElement.GetAttributeNode("WriteTime");

                if (writeTime != null)
                {
                    row.SetInt64(Row.WRITE_TIME_INDEX, Row.Int64FromString(writeTime.Value));
                }

                XmlAttribute actualTime = rowElement.GetAttributeNode("ActualTime");

                if (actualTime != null)
                {
                    row.SetInt64(Row.ACTUAL_TIME_INDEX, Row.Int64FromString(actualTime.Value));
                }

                XmlAttribute layer = rowElement.GetAttributeNode("Layer");

                if (layer != null)
                {
                    row.SetInt64(Row.LAYER_INDEX, Row.Int64FromString(layer.Value));
                }

                XmlAttribute location = rowElement.GetAttributeNode("Location");

                if (location != null)
                {
                    row.SetInt64(Row.LOCATION_INDEX, Row.Int64FromString(location.Value));
                }

                XmlAttribute readOffset = rowElement.GetAttributeNode("ReadOffset");

                if (readOffset != null)
                {
                    row.SetInt64(Row.OFFSET_INDEX, Row.Int64FromString(readOffset.Value));
                }

                XmlAttribute readSize = rowElement.GetAttributeNode("ReadSize");

                if (readSize != null)
                {
                    row.SetInt64(Row.READ_SIZE_INDEX, Row.Int64FromString(readSize.Value));
                }

                XmlAttribute writeSize = rowElement.GetAttributeNode("WriteSize");

                if (writeSize != null)
                {
                    row.SetInt64(Row.WRITE_SIZE_INDEX, Row.Int64FromString(writeSize.Value));
                }

                XmlAttribute priority = rowElement.GetAttributeNode("Priority");

                if (priority != null)
                {
                    row.SetInt64(Row.PRIORITY_INDEX, Row.Int64FromString(priority.Value));
                }

                Rows.Add(row);
            }

            // Update must run after all rows are loaded, because idle time and the seek split
            // compare each row with its neighbour. It also shifts the times so that the first row
            // starts at 0.
            Update();
        }

        /// <summary>
        /// Writes one Row element per row with the fifteen raw columns as attributes, in the names
        /// FromXmlNode reads. Delay, idle, throughput, seek-split and duplicate columns are not
        /// written, because FromXmlNode recomputes them through Update. Times are written after
        /// rebasing, so a reloaded table still starts at 0.
        /// </summary>
        public XmlNode ToXmlNode(XmlDocument document)
        {
            XmlElement tableElement = document.CreateElement("Table");

            foreach (Row row in mRows)
            {
                XmlElement rowElement = document.CreateElement("Row");

                XmlAttribute type = document.CreateAttribute("Type");
                // Numbers are written with long.ToString, without digit grouping, and
                // Int64FromString reads them back.
                type.Value = row.GetInt64(Row.TYPE_INDEX).ToString();
                rowElement.Attributes.Append(type);

                XmlAttribute tag = document.CreateAttribute("Tag");
                tag.Value = row.GetString(Row.TAG_INDEX);
                rowElement.Attributes.Append(tag);

                XmlAttribute device = document.CreateAttribute("Device");
                device.Value = row.GetString(Row.DEVICE_INDEX);
                rowElement.Attributes.Append(device);

                XmlAttribute archive = document.CreateAttribute("Archive");
                archive.Value = row.GetString(Row.ARCHIVE_INDEX);
                rowElement.Attributes.Append(archive);

                XmlAttribute file = document.CreateAttribute("File");
                file.Value = row.GetString(Row.FILE_INDEX);
                rowElement.Attributes.Append(file);

                XmlAttribute time = document.CreateAttribute("Time");
                time.Value = row.GetInt64(Row.TIME_INDEX).ToString();
                rowElement.Attributes.Append(time);

                XmlAttribute seekTime = document.CreateAttribute("SeekTime");
                seekTime.Value = row.GetInt64(Row.SEEK_TIME_INDEX).ToString();
                rowElement.Attributes.Append(seekTime);

                XmlAttribute readTime = document.CreateAttribute("ReadTime");
                readTime.Value = row.GetInt64(Row.READ_TIME_INDEX).ToString();
                rowElement.Attributes.Append(readTime);

                XmlAttribute writeTime = document.CreateAttribute("WriteTime");
                writeTime.Value = row.GetInt64(Row.WRITE_TIME_INDEX).ToString();
                rowElement.Attributes.Append(writeTime);

                XmlAttribute actualTime = document.CreateAttribute("ActualTime");
                actualTime.Value = row.GetInt64(Row.ACTUAL_TIME_INDEX).ToString();
                rowElement.Attributes.Append(actualTime);

                XmlAttribute layer = document.CreateAttribute("Layer");
                layer.Value = row.GetInt64(Row.LAYER_INDEX).ToString();
                rowElement.Attributes.Append(layer);

                XmlAttribute location = document.CreateAttribute("Location");
                location.Value = row.GetInt64(Row.LOCATION_INDEX).ToString();
                rowElement.Attributes.Append(location);

                XmlAttribute readOffset = document.CreateAttribute("ReadOffset");
                readOffset.Value = row.GetInt64(Row.OFFSET_INDEX).ToString();
                rowElement.Attributes.Append(readOffset);

                XmlAttribute readSize = document.CreateAttribute("ReadSize");
                readSize.Value = row.GetInt64(Row.READ_SIZE_INDEX).ToString();
                rowElement.Attributes.Append(readSize);

                XmlAttribute writeSize = document.CreateAttribute("WriteSize");
                writeSize.Value = row.GetInt64(Row.WRITE_SIZE_INDEX).ToString();
                rowElement.Attributes.Append(writeSize);

                XmlAttribute priority = document.CreateAttribute("Priority");
                priority.Value = row.GetInt64(Row.PRIORITY_INDEX).ToString();
                rowElement.Attributes.Append(priority);

                tableElement.AppendChild(rowElement);
            }

            return tableElement;
        }

        /// <summary>
        /// Sums the seek time of each row whose device, archive or file differs from the row before
        /// it. The first row has no predecessor and is never counted here, unlike
        /// UpdateInterAndIntraSeekTimes, which marks the first row's seek as inter-file.
        /// </summary>
        public long CalculateInterFileSeekTime()
        {
            long result = 0;

            // Runs over adjacent pairs, so a table of zero or one row returns 0.
            for (int rowIndex = 0; rowIndex < mRows.Count - 1; rowIndex++)
            {
                string device1 = mRows[rowIndex].GetString(Row.DEVICE_INDEX);
                string device2 = mRows[rowIndex + 1].GetString(Row.DEVICE_INDEX);

                string archive1 = mRows[rowIndex].GetString(Row.ARCHIVE_INDEX);
                string archive2 = mRows[rowIndex + 1].GetString(Row.ARCHIVE_INDEX);

                string file1 = mRows[rowIndex].GetString(Row.FILE_INDEX);
                string file2 = mRows[rowIndex + 1].GetString(Row.FILE_INDEX);

                if (file1 != file2
                    || device1 != device2
                    || archive1 != archive2)
                {
                    long seekTime = mRows[rowIndex + 1].GetInt64(Row.SEEK_TIME_INDEX);
                    result += seekTime;
                }
            }

            return result;
        }

        /// <summary>
        /// Measures repeated access over one file's rows, so the table passed in should hold a
        /// single path, as produced by GetPerPathTables. The ranges from CreateIntervals go to
        /// Interval.CreateIntervalAndCount. The counts it returns give the duplicate byte total and
        /// the lowest and highest count. With no intervals, the lowest and highest counts both come
        /// out as 0.
        /// </summary>
        public static void CalculateDuplicateInfo(Table perFileTable, out long duplicateBytes, out long duplicateMin, out long duplicateMax, CalculateDuplicateInfoType type)
        {
            duplicateMin = long.MaxValue;
            duplicateMax = long.MinValue;
            long result = 0;
            List<IntervalAndCount> intervals = Interval.CreateIntervalAndCount(CreateIntervals(perFileTable, type));

            foreach (IntervalAndCount interval in intervals)
            {
                if (interval.count > 1)
                {
                    // An interval covered count times holds count minus one extra copies. For
                    // example, a range 4096 to 4196 with count 3 adds 2 × 100 = 200 bytes.
                    result += ((interval.count - 1) * (interval.end - interval.start));
                }

                if (interval.count < duplicateMin)
                {
                    duplicateMin = interval.count;
                }

                if (interval.count > duplicateMax)
                {
                    duplicateMax = interval.count;
                }
            }

            duplicateBytes = result;

            // The sentinels survive only when the list is empty, and they are turned into 0 so
            // they never reach a display.
            if (duplicateMin == long.MaxValue)
            {
                duplicateMin = 0;
            }

            if (duplicateMax == long.MinValue)
            {
                duplicateMax = 0;
            }
        }

        /// <summary>
        /// Turns each row into a byte range that starts at the row's location. A location of 0 is
        /// taken as missing, and the offset is used as the start instead. The length is the read or
        /// write size, as chosen by type.
        /// </summary>
        private static List<Interval> CreateIntervals(Table perFileTable, CalculateDuplicateInfoType type)
        {
            List<Interval> result = new List<Interval>();

            foreach (Row row in perFileTable.mRows)
            {
                long location = row.GetInt64(Row.LOCATION_INDEX);
                long start = location;

                if (location == 0)
                {
                    // we don't have a valid location so use the offset
                    start += row.GetInt64(Row.OFFSET_INDEX);
                }

                long end;

                // For example, location 0, offset 8192 and read size 512 give the range 8192 to
                // 8704 for Read. For Write, the write size sets the length, and a row that only
                // read gives an empty range.
                if (type == CalculateDuplicateInfoType.Read)
                {
                    end = start + row.GetInt64(Row.READ_SIZE_INDEX);
                }
                else
                {
                    end = start + row.GetInt64(Row.WRITE_SIZE_INDEX);
                }

                result.Add(new Interval(start, end));
            }

            return result;
        }

        //--------------------
        #region - Private Methods -

        public List<Row> Rows
        {
            // Returns the live list, so adding to or removing from it changes the table directly
            // and does not rerun Update.
            get { return mRows; }
        }


        /// <summary>
        /// Fills the derived columns in a fixed order. Times are rebased first. Delay runs before
        /// idle, because it may raise a row's actual time, which idle then subtracts. Running
        /// Update a second time rebases again, which changes nothing once the first row is at 0.
        /// </summary>
        public void Update()
        {
            UpdateTime();
            UpdateDelayTime();
            UpdateIdleTime();
            UpdateThroughput();
            UpdateInterAndIntraSeekTimes();
        }


        // fill the delay column
        private void UpdateDelayTime()
        {
            // For each row, delay is the part of the actual time not covered by read, write and
            // seek. For example, actual 500, read 200, write 0 and seek 100 give a delay of 200.
            foreach (Row row in mRows)
            {
                long actualTime = row.GetInt64(Row.ACTUAL_TIME_INDEX);
                long readTime = row.GetInt64(Row.READ_TIME_INDEX);
                long writeTime = row.GetInt64(Row.WRITE_TIME_INDEX);
                long seekTime = row.GetInt64(Row.SEEK_TIME_INDEX);
                long delay;

                // When the parts add up to more than the recorded actual time, the actual time is
                // raised to their sum and the delay set to 0, so delay is never negative.
                if (actualTime < readTime + writeTime + seekTime)
                {
                    row.SetInt64(Row.ACTUAL_TIME_INDEX, readTime + writeTime + seekTime);
                    delay  = 0;
                }
                else
                {
                    delay = actualTime - readTime - writeTime - seekTime;
                }

                row.SetInt64(Row.DELAY_TIME_INDEX, delay);
            }
        }


        // fill the idle column
        private void UpdateIdleTime()
        {
            // Idle time is the gap between a row's end (time plus actual time) and the next row's
            // start. For example, time 1000, actual 300 and next time 2000 give an idle time of
            // 700.
            for (int rowIndex = 0; rowIndex < mRows.Count; rowIndex++)
            {
                long thisTime = mRows[rowIndex].GetInt64(Row.TIME_INDEX);
                long thisActualTime = mRows[rowIndex].GetInt64(Row.ACTUAL_TIME_INDEX);
                // The last row has no successor; using its own time makes the gap test fail, so
                // its idle time is 0.
                long nextTime = thisTime;

                if (rowIndex + 1 < mRows.Count)
                {
                    nextTime = mRows[rowIndex + 1].GetInt64(Row.TIME_INDEX);
                }

                long idleTime = 0;

                // When rows overlap or start together, the idle time stays 0 rather than going
                // negative.
                if (nextTime > thisTime)
                {
                    if (thisActualTime < (nextTime - thisTime))
                    {
                        idleTime = nextTime - thisTime - thisActualTime;
                    }
                }

                mRows[rowIndex].SetInt64(Row.IDLE_TIME_INDEX, idleTime);
            }
        }

        
        /// <summary>
        /// Splits each row's seek time into the inter-file or intra-file column, depending on
        /// whether the row changes path from its predecessor. Only one of the two columns is
        /// written per row, so the other keeps its earlier value, which is "0" for rows built by
        /// FromXmlNode. The first row is always counted as inter-file.
        /// </summary>
        private void UpdateInterAndIntraSeekTimes()
        {
            if (mRows.Count == 0)
            {
                return;
            }

            // initialize the first row
            mRows[0].SetInt64(Row.INTER_SEEK_TIME_INDEX, mRows[0].GetInt64(Row.SEEK_TIME_INDEX));

            for (int rowIndex = 0; rowIndex < mRows.Count - 1; rowIndex++)
            {
                string device1 = mRows[rowIndex].GetString(Row.DEVICE_INDEX);
                string device2 = mRows[rowIndex + 1].GetString(Row.DEVICE_INDEX);

                string archive1 = mRows[rowIndex].GetString(Row.ARCHIVE_INDEX);
                string archive2 = mRows[rowIndex + 1].GetString(Row.ARCHIVE_INDEX);

                string file1 = mRows[rowIndex].GetString(Row.FILE_INDEX);
                string file2 = mRows[rowIndex + 1].GetString(Row.FILE_INDEX);

                // Any difference in file, device or archive counts as a change of file; identical
                // triples count as a seek within the same file.
                if (file1 != file2
                    || device1 != device2
                    || archive1 != archive2)
                {
                    long seekTime = mRows[rowIndex + 1].GetInt64(Row.SEEK_TIME_INDEX);
                    mRows[rowIndex + 1].SetInt64(Row.INTER_SEEK_TIME_INDEX, seekTime);
                }
                else
                {
                    long seekTime = mRows[rowIndex + 1].GetInt64(Row.SEEK_TIME_INDEX);
                    mRows[rowIndex + 1].SetInt64(Row.INTRA_SEEK_TIME_INDEX, seekTime);
                }
            }
        }


        /// <summary>
        /// Computes throughput as size × 1,000,000 / time. With time in microseconds this is bytes
        /// per second: for example, 4096 bytes in 2000 µs give 2,048,000. Rows with zero time get
        /// throughput 0 instead of a division error. A very large size can overflow the unchecked
        /// multiplication.
        /// </summary>
        private void UpdateThroughput(UpdateThroughputType type)
        {
            int sizeIndex;
            int timeIndex;
            int throughputIndex;
            
            switch (type) 
            {
                case UpdateThroughputType.Read:
                    timeIndex = Row.READ_TIME_INDEX;
                    sizeIndex = Row.READ_SIZE_INDEX;
                    throughputIndex = Row.READ_THROUGHPUT_INDEX;
                    break;

                case UpdateThroughputType.Write:
                    timeIndex = Row.WRITE_TIME_INDEX;
                    sizeIndex = Row.WRITE_SIZE_INDEX;
                    throughputIndex = Row.WRITE_THROUGHPUT_INDEX;
                    break;

                // Only reachable with a value outside the two enum members.
                default:
                    throw new InvalidOperationException();
            }
           
            foreach (Row row in mRows)
            {
                long throughput = 0;
                long time = row.GetInt64(timeIndex);

                if (time != 0)
                {
                    long size = row.GetInt64(sizeIndex);

                    throughput = size * 1000000 / time;
                }

                row.SetInt64(throughputIndex, throughput);
            }
        }

        
        /// <summary>
        /// Fills both throughput columns, read first and then write; the two passes are
        /// independent.
        /// </summary>
        private void UpdateThroughput()
        {
            UpdateThroughput(UpdateThroughputType.Read);
            UpdateThroughput(UpdateThroughputType.Write);
        }


        /// <summary>
        /// Shifts every row's time so that the first row's time becomes 0; rows are not sorted.
        /// Rows before the first in time get negative values.
        /// </summary>
        private void UpdateTime()
        {
            long startTime = 0;

            if (mRows.Count != 0)
            {
                // For an empty table the shift stays 0 and the loop below does nothing.
                startTime = mRows[0].GetInt64(Row.TIME_INDEX);
            }

            foreach (Row row in mRows)
            {
                row.SetInt64(Row.TIME_INDEX, row.GetInt64(Row.TIME_INDEX) - startTime);
            }
        }

        #endregion

        //--------------------
        

        //--------------------
        #region - Member Variables - 

        private List<Row> mRows;
        #endregion

        //--------------------

        //--------------------
        #region - Construction / Destruction -

        public Table()
        {
            // Starts with an empty, non-null row list, so every method can iterate without a null
            // check.
            mRows = new List<Row>();
        }
        #endregion

        //--------------------
        #region - Public Methods -

        #region - Class Row -

        public class Row
        {
            /// <summary>
            /// Event type codes for the TYPE_INDEX column.
            /// </summary>
            public const int EVENT_TYPE_READ = 0;
            public const int EVENT_TYPE_WRITE = 1;

            /// <summary>
            /// Column positions into the data array, also used as the order of ListViewItem
            /// sub-items. Indices 0 to 15 are the raw columns read from XML; 16 to 23 are derived.
            /// </summary>
            public const int TYPE_INDEX = 0;
            public const int TAG_INDEX = 1;
            public const int DEVICE_INDEX = 2;
            public const int ARCHIVE_INDEX = 3;
            public const int FILE_INDEX = 4;
            public const int TIME_INDEX = 5;
            public const int SEEK_TIME_INDEX = 6;
            public const int READ_TIME_INDEX = 7;
            public const int WRITE_TIME_INDEX = 8;
            public const int ACTUAL_TIME_INDEX = 9;
            public const int LAYER_INDEX = 10;
            public const int LOCATION_INDEX = 11;
            public const int OFFSET_INDEX = 12;
            public const int READ_SIZE_INDEX = 13;
            public const int WRITE_SIZE_INDEX = 14;
            public const int PRIORITY_INDEX = 15;
            public const int DELAY_TIME_INDEX = 16;
            public const int IDLE_TIME_INDEX = 17;
            public const int READ_THROUGHPUT_INDEX = 18;
            public const int WRITE_THROUGHPUT_INDEX = 19;
            public const int INTER_SEEK_TIME_INDEX = 20;
            public const int INTRA_SEEK_TIME_INDEX = 21;
            public const int READ_DUPLICATE_INDEX = 22;
            public const int WRITE_DUPLICATE_INDEX = 23;

            /// <summary>
            /// Array length; every index constant above must stay below it.
            /// </summary>
            public const int INDEX_COUNT = 24;

            static private NumberFormatInfo sNumberFormatInfo;

            /// <summary>
            /// Every column is stored as a string, numbers included, so each GetInt64 parses and
            /// each SetInt64 formats.
            /// </summary>
            private string[] mData;

            #region - Construction / Destruction -

            static Row()
            {
                // Invariant culture number format with zero decimal digits, so the "N" format
                // prints whole numbers with comma grouping, such as 1234567 as "1,234,567".
                sNumberFormatInfo = new CultureInfo("").NumberFormat;
                sNumberFormatInfo.NumberDecimalDigits = 0;
            }


            public static long Int64FromString(string text)
            {
                // Accepts surrounding spaces, a sign and comma grouping, which makes it the exact
                // inverse of Int64ToString. Text that does not parse, including an empty string,
                // throws a FormatException.
                return long.Parse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, sNumberFormatInfo);
            }


            /// <summary>
            /// Grouped output with no decimals, used both for stored cells and for the summary
            /// text.
            /// </summary>
            public static string Int64ToString(long number)
            {
                return number.ToString("N", sNumberFormatInfo);
            }


            public Row()
            {
                // Text columns start empty and number columns start at "0", so GetInt64 on an
                // unset column returns 0 rather than failing to parse.
                mData = new string[INDEX_COUNT];

                for (int i = 0; i < INDEX_COUNT; i++)
                {
                    if (i == TAG_INDEX
                        || i == DEVICE_INDEX
                        || i == ARCHIVE_INDEX
                        || i == FILE_INDEX)
                    {
                        // string version
                        mData[i] = string.Empty;
                    }
                    else
                    {
                        // number version
                        mData[i] = "0";
                    }
                }
            }
            #endregion

            //--------------------
            #region - Public Methods -

            public bool Filter(List<IFilter> filters)
            {
                // A row passes only if every filter accepts it, and evaluation stops at the first
                // rejection. An empty filter list accepts every row.
                bool result = true;

                foreach (Table.Row.IFilter filter in filters)
                {
                    bool categoryResult = filter.Filter(this);

                    if (!categoryResult)
                    {
                        result = false;
                        break;
                    }
                }

                return result;
            }


            public string GetString(int index)
            {
                return mData[index];
            }


            /// <summary>
            /// Parses the stored string on each call, so calling it on a text column fails unless
            /// the text happens to be a number.
            /// </summary>
            public long GetInt64(int index)
            {
                return Int64FromString(mData[index]);
            }


            public void SetString(int index, string value)
            {
                mData[index] = value;
            }


            /// <summary>
            /// Stores the grouped "N" form, which GetString then returns, so GetString on a numeric
            /// column gives "1,024" rather than "1024".
            /// </summary>
            public void SetInt64(int index, long value)
            {
                mData[index] = Int64ToString(value);
            }


            /// <summary>
            /// The first column becomes the item text and the other 23 become sub-items in index
            /// order. Numbers appear with their digit grouping.
            /// </summary>
            public ListViewItem CreateListViewItem()
            {
                ListViewItem result = new ListViewItem(mData[0]);

                for (int i = 1; i < mData.Length; i++)
                {
                    result.SubItems.Add(mData[i]);
                }

                return result;
            }
            #endregion

            //--------------------
            
            //--------------------
            #region - Nested Classes -

            public class StringFilter : IFilter
            {
                /// <summary>
                /// Compared by exact, case-sensitive string equality against the column at mIndex.
                /// </summary>
                private string mString;
                private int mIndex;

                public StringFilter(string s, int index)
                {
                    mString = s;
                    mIndex = index;
                }


                /// <summary>
                /// A null filter string matches only a null cell, and an empty one only an empty
                /// cell.
                /// </summary>
                public bool Filter(Row row)
                {
                    string text = row.GetString(mIndex);

                    return text == mString;
                }
            }

            /// <summary>
            /// Accepts rows whose numeric column lies between the two bounds, both inclusive.
            /// </summary>
            public class RangeFilter : IFilter
            {
                private long mMin;
                private long mMax;
                private int mIndex;

                public RangeFilter(long min, long max, int index)
                {
                    mMin = min;
                    mMax = max;
                    mIndex = index;
                }
                

                /// <summary>
                /// The column is parsed as a number, so this filter should only be given a numeric
                /// column index.
                /// </summary>
                public bool Filter(Row row)
                {
                    long value = row.GetInt64(mIndex);

                    return (value >= mMin) && (value <= mMax);
                }
            }

            /// <summary>
            /// Selects rows whose start or end time falls within Min to Max, both inclusive. Min
            /// and Max can be changed after construction.
            /// </summary>
            public class TimeFilter : IFilter
            {
                private long mMin;
                private long mMax;

                public TimeFilter(long min, long max)
                {
                    mMin = min;
                    mMax = max;
                }


                public bool Filter(Row row)
                {
                    long startTime = row.GetInt64(Row.TIME_INDEX);
                    long actualTime = row.GetInt64(Row.ACTUAL_TIME_INDEX);
                    long endTime = startTime + actualTime;

                    // For example, with Min 100 and Max 200, a row from 150 to 400 passes on its
                    // start; a row from 50 to 300 fails both tests even though it covers the whole
                    // range.
                    return ((startTime >= Min && startTime <= Max)
                        || (endTime >= Min) && (endTime <= Max));
                }


                public long Min
                {
                    get { return mMin; }
                    set { mMin = value; }
                }

                
                public long Max
                {
                    get { return mMax; }
                    set { mMax = value; }
                }
            }

            /// <summary>
            /// Implemented by the filters above and combined by Row.Filter.
            /// </summary>
            public interface IFilter
            {
               bool Filter(Row row);
            }
            #endregion

            //--------------------
            
        }
        #endregion

        #endregion
    }
}
