/*
 * Registers and runs self-checks for the profile analyzer: command-line parsing, interval
 * splitting, the three profile loaders, Table row storage, derived columns, filters, duplicate
 * counting, XML round trips, per-path splitting, Project add/remove, graph drawing and the test
 * runner itself. The static constructor adds each top-level test delegate to the shared TestSuite
 * instance, and Run hands control to that suite, which calls them. Each top-level test calls
 * smaller private methods that build tables or load files under testdata/ and check the results
 * with Assert.Condition. The class holds no fields, so every test keeps its Table, Profile or
 * Project in locals.
 */
using System;
using TestSuite;

namespace FileProfileAnalyzer
{
    public static class TestBed
    {
        /// <summary>
        /// The runtime calls this once, before the first access to any static member, so calling
        /// Run is enough to register all ten delegates before the suite starts. Delegates are added
        /// in the order listed, with TestTestSuite added last.
        /// </summary>
        static TestBed()
        {
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestInterval ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestPRODGProfileLoader ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestProfile ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestProject ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestSimpleProfilerProfileLoader ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestTable ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestXBOX360ProfileLoader ) );

            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestCommandLine ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestGraph ) );
            TestSuite.TestSuite.Instance.Add( new TestDelegate( TestTestSuite ) );
        }

        /// <summary>
        /// Touching this member triggers the static constructor, so the shared suite already holds
        /// every test when Instance.Run executes; reporting is left to TestSuite.
        /// </summary>
        public static void Run()
        {
            TestSuite.TestSuite.Instance.Run();
        }

        /// <summary>
        /// Runs the command-line cases in sequence. Each case builds a whole command string,
        /// executable name included, because CommandLine takes the full line rather than an
        /// argument array.
        /// </summary>
        private static void TestCommandLine()
        {
            TestCommandLineEmpty();
            TestCommandLineHelp();
            TestCommandLineFile();
            TestCommandLineTimeRange();
            TestCommandLineLastTime();
        }

        /// <summary>
        /// With only the executable name, every getter is expected to return false; the out values
        /// are not checked after a false return.
        /// </summary>
        private static void TestCommandLineEmpty()
        {
            string fileName;
            int timeRangeStart, timeRangeEnd;
            int lastTime;

            string commandLine = "FPA.exe";
            Assert.Condition(!CommandLine.GetHelp(commandLine));
            Assert.Condition(!CommandLine.GetFileName(commandLine, out fileName));
            Assert.Condition(!CommandLine.GetTimeRange(commandLine, out timeRangeStart, out timeRangeEnd));
            Assert.Condition(!CommandLine.GetLastTime(commandLine, out lastTime));
        }

        private static void TestCommandLineHelp()
        {
            // "-h" alone is expected to turn help on.
            string commandLine = "FPA.exe -h";
            Assert.Condition(CommandLine.GetHelp(commandLine));
        }

        private static void TestCommandLineFile()
        {
            string fileName;
            
            // The file name may come bare or after -f, with no space between the option and its
            // value.
            string commandLineFileName = "FPA.exe file.txt";
            Assert.Condition(CommandLine.GetFileName(commandLineFileName, out fileName) && fileName == "file.txt");
            string commandLineFArgument = "FPA.exe -ffile.txt";
            Assert.Condition(CommandLine.GetFileName(commandLineFArgument, out fileName) && fileName == "file.txt");
            // The executable path is quoted and contains a space, and an option with a value comes
            // before the file. The expected result is the second quoted token with its quotes
            // removed, so neither the program path nor -l5 may be taken as the file.
            string commandLineQuoted = "\"C:\\Program Files\\FPA.exe\" -l5 \"my file.txt\"";
            Assert.Condition(CommandLine.GetFileName(commandLineQuoted, out fileName) && fileName == "my file.txt");
        }

        private static void TestCommandLineTimeRange()
        {
            int timeRangeStart, timeRangeEnd;

            // Digits may be grouped with commas, which are dropped, so "123,456" reads as 123456;
            // the dash separates start from end.
            string commandLineNormalRange = "FPA.exe -t123,456-234,567";
            Assert.Condition(CommandLine.GetTimeRange(commandLineNormalRange, out timeRangeStart, out timeRangeEnd)
                          && timeRangeStart == 123456
                          && timeRangeEnd == 234567);
            // With the start left out, as in "-t-234,567", the start is expected to default to 0.
            string commandLineOnlyEnd = "FPA.exe -t-234,567";
            Assert.Condition(CommandLine.GetTimeRange(commandLineOnlyEnd, out timeRangeStart, out timeRangeEnd)
                          && timeRangeStart == 0
                          && timeRangeEnd == 234567);
            // With no dash, only a start is given, and the end is expected to be int.MaxValue, an
            // open upper bound.
            string commandLineOnlyStart = "FPA.exe -t123,456";
            Assert.Condition(CommandLine.GetTimeRange(commandLineOnlyStart, out timeRangeStart, out timeRangeEnd)
                          && timeRangeStart == 123456
                          && timeRangeEnd == int.MaxValue);
        }

        private static void TestCommandLineLastTime()
        {
            int lastTime;

            // The value follows -l directly, with no space.
            string commandLineLastTime = "FPA.exe -l12345";
            Assert.Condition(CommandLine.GetLastTime(commandLineLastTime, out lastTime) && lastTime == 12345);

            // The trailing space checks that whitespace after the value neither stops the number
            // from being read nor becomes part of it.
            string commandLineLastTimeWhiteSpace = "FPA.exe -l54321 ";
            Assert.Condition(CommandLine.GetLastTime(commandLineLastTimeWhiteSpace, out lastTime) && lastTime == 54321);
        }

        /// <summary>
        /// CreateIntervalAndCount is expected to cut a list of intervals into pieces at every start
        /// and end point and give each piece the number of input intervals covering it. These cases
        /// cover a gap, touching ends, identical intervals and partial overlaps.
        /// </summary>
        private static void TestInterval()
        {
            TestIntervalNoOverlap0();
            TestIntervalNoOverlap1();

            TestIntervalOverlap0();
            TestIntervalOverlap1();
            TestIntervalOverlap2();
        }

        /// <summary>
        /// 0–10 and 15–20 leave a gap, so every returned piece should have count 1; the loop stops
        /// at the first piece that breaks this.
        /// </summary>
        private static void TestIntervalNoOverlap0()
        {
            System.Collections.Generic.List<Interval> intervals = new System.Collections.Generic.List<Interval>();
            intervals.Add( new Interval( 0, 10 ) );
            intervals.Add( new Interval( 15, 20 ) );

            System.Collections.Generic.List<IntervalAndCount> intervalWithCounts = Interval.CreateIntervalAndCount( intervals );

            foreach( IntervalAndCount intervalWithCount in intervalWithCounts )
            {
                if( intervalWithCount.count != 1 )
                {
                    Assert.Condition( intervalWithCount.count == 1, "No overlap" );
                    break;
                }
            }
        }

        /// <summary>
        /// Touching ends do not count as overlap. 0–10 and 10–15 share only the point 10, so two
        /// pieces come back, each with count 1, and there is no zero-length piece at 10.
        /// </summary>
        private static void TestIntervalNoOverlap1()
        {
            System.Collections.Generic.List<Interval> intervals = new System.Collections.Generic.List<Interval>();
            intervals.Add( new Interval( 0, 10 ) );
            intervals.Add( new Interval( 10, 15 ) );

            System.Collections.Generic.List<IntervalAndCount> intervalWithCounts = Interval.CreateIntervalAndCount( intervals );

            Assert.Condition( intervalWithCounts.Count == 2, "Expecting 2 intervals" );
            Assert.Condition( intervalWithCounts[ 0 ].start == 0 && intervalWithCounts[ 0 ].end == 10 && intervalWithCounts[ 0 ].count == 1, "Interval 1" );
            Assert.Condition( intervalWithCounts[ 1 ].start == 10 && intervalWithCounts[ 1 ].end == 15 && intervalWithCounts[ 1 ].count == 1, "Interval 2" );
        }

        /// <summary>
        /// Two identical intervals collapse into a single piece 0–10 with count 2, not two separate
        /// pieces.
        /// </summary>
        private static void TestIntervalOverlap0()
        {
            System.Collections.Generic.List<Interval> intervals = new System.Collections.Generic.List<Interval>();
            intervals.Add( new Interval( 0, 10 ) );
            intervals.Add( new Interval( 0, 10 ) );

            System.Collections.Generic.List<IntervalAndCount> intervalWithCounts = Interval.CreateIntervalAndCount( intervals );

            Assert.Condition( intervalWithCounts.Count == 1, "Expecting 1 interval" );
            Assert.Condition( intervalWithCounts[ 0 ].start == 0 && intervalWithCounts[ 0 ].end == 10 && intervalWithCounts[ 0 ].count == 2, "Interval 1" );
        }

        /// <summary>
        /// 0–10 and 6–15 are cut at 6 and 10: 0–6 is covered once, 6–10 twice and 10–15 once.
        /// </summary>
        private static void TestIntervalOverlap1()
        {
            System.Collections.Generic.List<Interval> intervals = new System.Collections.Generic.List<Interval>();
            intervals.Add( new Interval( 0, 10 ) );
            intervals.Add( new Interval( 6, 15 ) );

            System.Collections.Generic.List< IntervalAndCount > intervalWithCounts = Interval.CreateIntervalAndCount( intervals );

            Assert.Condition( intervalWithCounts.Count == 3, "Expecting 3 intervals" );
            Assert.Condition( intervalWithCounts[ 0 ].start == 0 && intervalWithCounts[ 0 ].end == 6 && intervalWithCounts[ 0 ].count == 1, "Interval 1" );
            Assert.Condition( intervalWithCounts[ 1 ].start == 6 && intervalWithCounts[ 1 ].end == 10 && intervalWithCounts[ 1 ].count == 2, "Interval 2" );
            Assert.Condition( intervalWithCounts[ 2 ].start == 10 && intervalWithCounts[ 2 ].end == 15 && intervalWithCounts[ 2 ].count == 1, "Interval 3" );
        }

        /// <summary>
        /// An overlap of a single unit is still split out: 0–11 and 10–15 give 0–10 (count 1),
        /// 10–11 (count 2) and 11–15 (count 1).
        /// </summary>
        private static void TestIntervalOverlap2()
        {
            System.Collections.Generic.List<Interval> intervals = new System.Collections.Generic.List<Interval>();
            intervals.Add( new Interval( 0, 11 ) );
            intervals.Add( new Interval( 10, 15 ) );

            System.Collections.Generic.List< IntervalAndCount > intervalWithCounts = Interval.CreateIntervalAndCount( intervals );

            Assert.Condition( intervalWithCounts.Count == 3, "Expecting 3 intervals" );
            Assert.Condition( intervalWithCounts[ 0 ].start == 0 && intervalWithCounts[ 0 ].end == 10 && intervalWithCounts[ 0 ].count == 1, "Interval 1" );
            Assert.Condition( intervalWithCounts[ 1 ].start == 10 && intervalWithCounts[ 1 ].end == 11 && intervalWithCounts[ 1 ].count == 2, "Interval 2" );
            Assert.Condition( intervalWithCounts[ 2 ].start == 11 && intervalWithCounts[ 2 ].end == 15 && intervalWithCounts[ 2 ].count == 1, "Interval 3" );
        }

        /// <summary>
        /// Check is expected to tell a well-formed log from a broken one. LoadTable then parses the
        /// good one into five rows, and the asserted values come from that data file.
        /// </summary>
        private static void TestPRODGProfileLoader()
        {
            Assert.Condition( PRODGProfileLoader.Check( "testdata/profile_ps3log_0.txt" ) );

            Assert.Condition( !PRODGProfileLoader.Check( "testdata/broken_profile_ps3log_0.txt" ) );

            Table table = PRODGProfileLoader.LoadTable( "testdata/profile_ps3log_0.txt" );

            Assert.Condition( table.Rows.Count == 5 );

            // Spot checks cover the first row's file path and seek time, the second row's start
            // and seek time, and the third row's size and throughput, so each kind of field is
            // exercised without listing every cell.
            Assert.Condition( table.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "data/common/config/loadtime_marker" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.SEEK_TIME_INDEX ) == 4000 );

            Assert.Condition( table.Rows[ 1 ].GetInt64( Table.Row.TIME_INDEX ) == 4000 );
            Assert.Condition( table.Rows[ 1 ].GetInt64( Table.Row.SEEK_TIME_INDEX ) == 3000 );

            Assert.Condition( table.Rows[ 2 ].GetInt64( Table.Row.READ_SIZE_INDEX ) == 12 );
            Assert.Condition( table.Rows[ 2 ].GetInt64( Table.Row.READ_THROUGHPUT_INDEX ) == 2400 );
        }

        /// <summary>
        /// Only sets FileName on a new Profile. Nothing is asserted, so this passes as long as the
        /// setter does not throw.
        /// </summary>
        private static void TestProfile()
        {
            // FileName
            {
                string fileName = "testdata/profile_xbox360_0.txt";
                Profile profile = new Profile();
                profile.FileName = fileName;
            }
        }

        /// <summary>
        /// Exercises Project's profile list: add, duplicate add, remove and repeated remove. It
        /// then saves the project to XML and loads it back, and finally round-trips a single
        /// Profile on its own.
        /// </summary>
        private static void TestProject()
        {
            string fileName0 = "testdata/profile_xbox360_0.txt";
            string fileName1 = "testdata/profile_xbox360_1.txt";
            string fileName2 = "testdata/profile_xbox360_2.txt";
            string fileName3 = "testdata/profile_xbox360_3.txt";
            string fileName4 = "testdata/profile_xbox360_4.txt";
            string fileName5 = "testdata/profile_xbox360_5.txt";

            Profile profile0 = new Profile();
            Profile profile1 = new Profile();
            Profile profile2 = new Profile();
            Profile profile3 = new Profile();
            Profile profile4 = new Profile();
            Profile profile5 = new Profile();

            // Each profile loads its own file before being added. Six separate Profile objects are
            // needed, because adding the same one twice is expected to throw.
            profile0.LoadData( fileName0 );
            profile1.LoadData( fileName1 );
            profile2.LoadData( fileName2 );
            profile3.LoadData( fileName3 );
            profile4.LoadData( fileName4 );
            profile5.LoadData( fileName5 );

            // A new project is expected to start with no profiles.
            Project project = new Project();

            Assert.Condition( project.Profiles.Count == 0, "project.Profiles.Count != 0" );

            // Add
            project.AddProfile( profile0 );
            Assert.Condition( project.Profiles.Count == 1, "project.Profiles.Count != 1" );

            project.AddProfile( profile1 );
            project.AddProfile( profile2 );
            project.AddProfile( profile3 );
            project.AddProfile( profile4 );
            project.AddProfile( profile5 );
            Assert.Condition( project.Profiles.Count == 6, "project.Profiles.Count != 6" );

            // Add duplicate
            try
            {
                // Adding profile3 a second time must throw InvalidOperationException. C# requires
                // the specific catch before the general one, so any other exception type lands in
                // the second catch and fails. The count check afterwards confirms the rejected add
                // left the list at six.
                project.AddProfile( profile3 );
                Assert.Condition( false, "Add duplicate not found" );
            }
            catch( System.InvalidOperationException e )
            {
                Assert.Condition( true, "Add duplicate found and proper exception thrown" );
            }
            catch( Exception e )
            {
                Assert.Condition( false, "Add duplicate found but not the proper exception thrown" );
            }
            Assert.Condition( project.Profiles.Count == 6, "Add duplicate file -> project.Profiles.Count != 6" );

            // Remove
            project.RemoveProfile( profile1 );
            // Removing profile1, profile3 and profile5 leaves profile0, profile2 and profile4,
            // three in all.
            project.RemoveProfile( profile3 );
            project.RemoveProfile( profile5 );

            Assert.Condition( project.Profiles.Count == 3, "project.Profiles.Count != 3" );

            // Remove removed
            try
            {
                // profile1 is already gone, so removing it again must throw
                // InvalidOperationException and leave the count at three.
                project.RemoveProfile( profile1 );
                Assert.Condition( false, "Remove removed worked, meaning it wasn't removed properly the first time" );
            }
            catch( System.InvalidOperationException e )
            {
                Assert.Condition( true, "Remove removed file and proper exception thrown" );
            }
            catch( Exception e )
            {
                Assert.Condition( false, "Remove removed file but not the proper exception thrown" );
            }
            Assert.Condition( project.Profiles.Count == 3, "project.Profiles.Count != 3" );

            // test ToNode / FromNode
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // The project node becomes the document root, so document.FirstChild below is that
            // same node, read back into a fresh Project.
            document.AppendChild( project.ToXmlNode( document ) );

            Project projectFromNode = new Project();
            projectFromNode.FromXmlNode( document.FirstChild );

            // Only the profile count is compared, not the contents of each profile.
            Assert.Condition( project.Profiles.Count == projectFromNode.Profiles.Count, "Save -> Load does not work" );

            // a Windows profile keeps its format, writes and duplicates
            Profile profile = new Profile();
            // The profile is serialised into the same document the project used, and a fresh
            // Profile reads the node back.
            profile.LoadData( "testdata/simple_profiler.xml" );
            Profile profileFromNode = new Profile();
            profileFromNode.FromXmlNode( profile.ToXmlNode( document ) );
            Assert.Condition( profileFromNode.DataFormat == Profile.DataFormatType.Windows, "Save -> Load format" );
            // Comparing the whole totals string checks every total at once, including the write
            // and duplicate figures, rather than checking single columns.
            Assert.Condition( profileFromNode.Table.CreateTotalsSummaryString() == profile.Table.CreateTotalsSummaryString(), "Save -> Load totals" );
        }

        /// <summary>
        /// The simple profiler loader is used through an instance and its Load method. The other
        /// two loaders are called through a static LoadTable, while Check is static on all three.
        /// </summary>
        private static void TestSimpleProfilerProfileLoader()
        {
            Assert.Condition( SimpleProfileLoader.Check( "testdata/simple_profiler.xml" ) );

            Assert.Condition( !SimpleProfileLoader.Check( "testdata/broken_simple_profiler.xml" ) );

            SimpleProfileLoader loader = new SimpleProfileLoader();
            Table table = loader.Load( "testdata/simple_profiler.xml" );

            // The sample XML is expected to yield twelve rows.
            Assert.Condition( table.Rows.Count == 12 );

            // first row
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.TYPE_INDEX ) == 1 );
            // The first row has type 1, the value used for the write row in TestTableReadAndWrite,
            // and carries a write time and size. The second row, type 0, carries a read time and
            // size.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.WRITE_TIME_INDEX ) == 10532 );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.WRITE_SIZE_INDEX ) == 1048576 );

            // second row
            Assert.Condition( table.Rows[ 1 ].GetInt64( Table.Row.TYPE_INDEX ) == 0 );
            Assert.Condition( table.Rows[ 1 ].GetInt64( Table.Row.READ_TIME_INDEX ) == 170 );
            Assert.Condition( table.Rows[ 1 ].GetInt64( Table.Row.READ_SIZE_INDEX ) == 65536 );

        }
        
        /// <summary>
        /// Runs the Table checks in sequence. Each check builds its own table, so a failing check
        /// does not change the inputs of the others.
        /// </summary>
        private static void TestTable()
        {
            // Row
            TestTableRow();

            // Update
            TestTableUpdate0();
            // TestTableUpdate1 differs from Update0 only in having actual times below seek plus
            // read, which changes how idle and delay are worked out.
            TestTableUpdate1();

            // throughput calculations
            TestTableWriteThroughput();

            // duplicate info
            TestTableDuplicateRead();
            // Same overlap layout as the read case, but on the write size column.
            TestTableDuplicateWrite();

            // xml
            TestTableReadAndWrite();

            // labels
            TestTableUnique();

            // file details
            TestTablePerPath();

            // totals, filters and time lookup
            TestTableTotalsSummary();
            TestTableFilter();
            TestTableRowOnTime();
        }

        /// <summary>
        /// Builds one read row and one write row, updates the table, then checks the readable
        /// totals. The expected strings imply 1000 time units per millisecond and byte units in
        /// steps of 1024.
        /// </summary>
        private static void TestTableTotalsSummary()
        {
            // A table with no rows is expected to give an empty summary, not a summary of zeros.
            Assert.Condition( new Table().CreateTotalsSummaryString() == string.Empty, "empty table" );

            Table table = new Table();
            Table.Row row = new Table.Row();
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 2000 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 3000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 6000 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 1572864 );
            table.Rows.Add( row );
            row = new Table.Row();
            // Row 1 starts at 10000 with no actual time, only a write time of 4000.
            row.SetInt64( Table.Row.TIME_INDEX, 10000 );
            row.SetInt64( Table.Row.WRITE_TIME_INDEX, 4000 );
            row.SetInt64( Table.Row.WRITE_SIZE_INDEX, 2048 );
            table.Rows.Add( row );
            // After Update, the first row starts at 0. Worked totals: total time matches row 1's
            // start plus its write time, 10000 + 4000 = 14000, "14 ms". Delay is 6000 − (2000 +
            // 3000) = 1000. Idle is 10000 − 6000 = 4000. Read is 1572864 = 1.5 × 1048576, "1.50
            // MB", and write is 2048, "2.00 KB".
            table.Update();
            // The duplicate count is set after Update and is expected to appear as "512 bytes",
            // since 512 is below one kilobyte.
            table.Rows[ 0 ].SetInt64( Table.Row.READ_DUPLICATE_INDEX, 512 );

            string summary = table.CreateTotalsSummaryString();
            Assert.Condition( summary.Contains( "Total time = 14 ms" ), summary );
            Assert.Condition( summary.Contains( "Seek time = 2 ms" ) && summary.Contains( "Delay time = 1 ms" ) && summary.Contains( "Idle time = 4 ms" ), summary );
            Assert.Condition( summary.Contains( "Read = 1.50 MB" ) && summary.Contains( "Write = 2.00 KB" ), summary );
            Assert.Condition( summary.Contains( "Duplicate read = 512 bytes" ), summary );
        }

        /// <summary>
        /// One row on device A:. The time checks below treat it as covering 1000 to 1500, its start
        /// plus its actual time. The filters test string matching, an inclusive numeric range and
        /// time overlap.
        /// </summary>
        private static void TestTableFilter()
        {
            Table.Row row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            row.SetInt64( Table.Row.TIME_INDEX, 1000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 500 );

            System.Collections.Generic.List<Table.Row.IFilter> filters = new System.Collections.Generic.List<Table.Row.IFilter>();
            // An empty filter list lets the row through.
            Assert.Condition( row.Filter( filters ), "no filter" );

            filters.Add( new Table.Row.StringFilter( "A:", Table.Row.DEVICE_INDEX ) );
            // 500 equals the range's upper bound and still passes, so RangeFilter bounds are
            // inclusive.
            filters.Add( new Table.Row.RangeFilter( 400, 500, Table.Row.ACTUAL_TIME_INDEX ) );
            // The window 1200–1500 overlaps the later part of the row and ends exactly on its end
            // time.
            filters.Add( new Table.Row.TimeFilter( 1200, 1500 ) );
            Assert.Condition( row.Filter( filters ), "inside and on the bounds" );
            // A window 0–1000 that touches only the row's start still matches.
            Assert.Condition( new Table.Row.TimeFilter( 0, 1000 ).Filter( row ), "start on the bound" );

            Assert.Condition( !new Table.Row.StringFilter( "B:", Table.Row.DEVICE_INDEX ).Filter( row ), "other string" );
            Assert.Condition( !new Table.Row.RangeFilter( 501, 600, Table.Row.ACTUAL_TIME_INDEX ).Filter( row ), "out of range" );
            // A window starting at 1501, one past the row's end, does not match.
            Assert.Condition( !new Table.Row.TimeFilter( 1501, 2000 ).Filter( row ), "after the time" );

            // Adding a window 0–999 that ends just before the row starts makes Row.Filter false,
            // because every filter in the list must pass.
            filters.Add( new Table.Row.TimeFilter( 0, 999 ) );
            Assert.Condition( !row.Filter( filters ), "one filter fails" );
        }

        /// <summary>
        /// Row 0 covers 0–100 and row 1 covers 1000–1200. GetRowOnTime is expected to return the
        /// row covering a time, the earlier row for a time in a gap, and null past the end of the
        /// last row.
        /// </summary>
        private static void TestTableRowOnTime()
        {
            Table table = new Table();
            Table.Row row0 = new Table.Row();
            row0.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 100 );
            table.Rows.Add( row0 );
            Table.Row row1 = new Table.Row();
            row1.SetInt64( Table.Row.TIME_INDEX, 1000 );
            row1.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 200 );
            table.Rows.Add( row1 );

            Assert.Condition( table.GetRowOnTime( 50 ) == row0, "within a row" );
            // 500 falls in the gap between 100 and 1000 and maps to row 0, the last row to start
            // before it.
            Assert.Condition( table.GetRowOnTime( 500 ) == row0, "between rows" );
            // 1200 is exactly where row 1 ends (1000 + 200), so the end is inclusive; 1201 is one
            // past it.
            Assert.Condition( table.GetRowOnTime( 1200 ) == row1, "end of the last row" );
            Assert.Condition( table.GetRowOnTime( 1201 ) == null, "past the end" );
        }

        /// <summary>
        /// Draws a ThroughputGraph into an off-screen 300×400 bitmap and checks the pixel colours.
        /// Rows not in the selected table are expected to be drawn in RGB (0,128,0), and no such
        /// pixel should remain once every row is selected.
        /// </summary>
        private static void TestGraph()
        {
            Profile profile = new Profile();
            profile.LoadData( "testdata/simple_profiler.xml" );
            Table selected = new Table();
            Graph graph = new ThroughputGraph();

            using( System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap( 300, 400 ) )
            using( System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage( bitmap ) )
            {
                // An empty table only has to draw without throwing.
                graph.Draw( graphics, 300, 400, new Table(), new System.Collections.Generic.List<Table.Row.IFilter>(), selected );

                graph.Draw( graphics, 300, 400, profile.Table, new System.Collections.Generic.List<Table.Row.IFilter>(), selected );
                Assert.Condition( HasColor( bitmap, System.Drawing.Color.FromArgb( 0, 128, 0 ) ), "inactive read drawn" );

                // Selecting every row of the profile leaves no row inactive.
                selected.Rows.AddRange( profile.Table.Rows );
                // The bitmap is not cleared between draws, so this check passes only if this draw
                // covers every pixel the previous draw turned green.
                graph.Draw( graphics, 300, 400, profile.Table, new System.Collections.Generic.List<Table.Row.IFilter>(), selected );
                Assert.Condition( !HasColor( bitmap, System.Drawing.Color.FromArgb( 0, 128, 0 ) ), "all rows active" );
            }
        }

        /// <summary>
        /// Uses a private TestSuite rather than the shared Instance, so the deliberate failure does
        /// not count against the main run.
        /// </summary>
        private static void TestTestSuite()
        {
            // a test that throws fails, and the run goes on to its report
            TestSuite.TestSuite suite = new TestSuite.TestSuite();
            // The anonymous method converts to the delegate type that Add takes, and it always
            // throws.
            suite.Add( delegate { throw new InvalidOperationException( "thrown on purpose" ); } );
            suite.Run();
            // Assumes the nested Run has opened a form that is last in Application.OpenForms, and
            // closes it before the count is checked.
            System.Windows.Forms.Application.OpenForms[ System.Windows.Forms.Application.OpenForms.Count - 1 ].Close();

            // Exactly one failure, from the throw, means Run caught the exception and completed
            // instead of letting it escape.
            Assert.Condition( suite.Failed == 1, "a throwing test fails" );
        }

        /// <summary>
        /// Scans the bitmap row by row and returns true at the first pixel whose ARGB value equals
        /// the colour's, alpha included, so a partly transparent green does not match. An image
        /// without the colour costs Width × Height GetPixel calls, 120000 for the 300×400 test
        /// bitmap.
        /// </summary>
        private static bool HasColor( System.Drawing.Bitmap bitmap, System.Drawing.Color color )
        {
            for( int y = 0; y < bitmap.Height; y++ )
            {
                for( int x = 0; x < bitmap.Width; x++ )
                {
                    if( bitmap.GetPixel( x, y ).ToArgb() == color.ToArgb() )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a distinct value to each of thirteen columns and reads every one back, so two
        /// columns sharing storage would show up as a mismatch.
        /// </summary>
        private static void TestTableRow()
        {
            Table.Row row = new Table.Row();
            row.SetInt64( Table.Row.TYPE_INDEX, 1234567890 );
            row.SetString( Table.Row.TAG_INDEX, "TAG" );
            row.SetString( Table.Row.DEVICE_INDEX, "DEVICE" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "ARCHIVE" );
            row.SetString( Table.Row.FILE_INDEX, "FILE" );
            row.SetInt64( Table.Row.TIME_INDEX, 1111 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 2222 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 3333 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 4444 );
            row.SetInt64( Table.Row.LAYER_INDEX, 5555 );
            row.SetInt64( Table.Row.LOCATION_INDEX, 6666 );
            row.SetInt64( Table.Row.OFFSET_INDEX, 7777 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 8888 );

            Assert.Condition( row.GetInt64( Table.Row.TYPE_INDEX ) == 1234567890, "EVENT_INDEX" );
            Assert.Condition( row.GetString( Table.Row.TAG_INDEX ) == "TAG", "TAG_INDEX" );
            Assert.Condition( row.GetString( Table.Row.DEVICE_INDEX ) == "DEVICE", "DEVICE_INDEX" );
            Assert.Condition( row.GetString( Table.Row.ARCHIVE_INDEX ) == "ARCHIVE", "ARCHIVE_FILE_INDEX" );
            Assert.Condition( row.GetString( Table.Row.FILE_INDEX ) == "FILE", "FILE_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.TIME_INDEX ) == 1111, "TIME_INDEX" ); 
            Assert.Condition( row.GetInt64( Table.Row.SEEK_TIME_INDEX ) == 2222, "SEEK_TIME_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.READ_TIME_INDEX ) == 3333, "READ_TIME_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.ACTUAL_TIME_INDEX ) == 4444, "ACTUAL_TIME_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.LAYER_INDEX ) == 5555, "LAYER_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.LOCATION_INDEX ) == 6666, "LOCATION_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.OFFSET_INDEX ) == 7777, "READ_OFFSET_INDEX" );
            Assert.Condition( row.GetInt64( Table.Row.READ_SIZE_INDEX ) == 8888, "READ_SIZE_INDEX" );
        }

        /// <summary>
        /// Two read rows with starts a million units apart. Update is expected to shift start times
        /// so row 0 starts at 0, and to fill in idle, delay and throughput.
        /// </summary>
        private static void TestTableUpdate0()
        {
            Table table = new Table();

            // row 0
            Table.Row row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 1000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 5000 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 70000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 80000 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 7000 );
            table.Rows.Add( row );

            // row 1
            row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 2000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 2500 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 35000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 40000 );
            table.Rows.Add( row );

            // Update
            table.Update();

            // Row 0's start of 1000000 becomes 0 and row 1's 2000000 becomes 1000000, so the
            // column sum is 1000000.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.TIME_INDEX ) == 0, "Start time != 0" );
            Assert.Condition( table.SumColumn( Table.Row.TIME_INDEX ) == 1000000, "SumColumn" );
            // The minimum seek, 2500, comes from row 1 and the maximum read, 70000, from row 0, so
            // the aggregates cover every row.
            Assert.Condition( table.MinColumn( Table.Row.SEEK_TIME_INDEX ) == 2500, "MinColumn" );
            Assert.Condition( table.MaxColumn( Table.Row.READ_TIME_INDEX ) == 70000, "MaxColumn" );

            // Idle is the gap to the next start minus actual time: 1000000 − 80000 = 920000. Delay
            // is the part of actual time not taken by seek and read: 80000 − 75000 = 5000.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.IDLE_TIME_INDEX ) == 1000000 - 80000, "IDLE_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.DELAY_TIME_INDEX ) == 80000 - ( 5000 + 70000 ), "DELAY_TIME_INDEX" );
            // The expected throughput of 100000 equals 7000 bytes × 1000000 / 70000 read time.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.READ_THROUGHPUT_INDEX ) == 100000, "THROUGHPUT_INDEX" );
        }

        /// <summary>
        /// Same layout as Update0, but the actual times are below seek plus read (40000 &lt;
        /// 75000).
        /// </summary>
        private static void TestTableUpdate1()
        {
            Table table = new Table();

            // row 0
            Table.Row row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 1000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 5000 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 70000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 40000 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 7000 );
            table.Rows.Add( row );

            // row 1
            row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 2000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 2500 );
            row.SetInt64( Table.Row.READ_TIME_INDEX, 35000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 20000 );
            table.Rows.Add( row );

            // Update
            table.Update();

            // When actual time is the smaller value, idle is measured from seek plus read: 1000000
            // − 75000 = 925000. Delay is expected to be 0 rather than −35000. Throughput still
            // uses the read time and stays at 100000.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.IDLE_TIME_INDEX ) == 1000000 - ( 5000 + 70000 ), "IDLE_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.DELAY_TIME_INDEX ) == 0, "DELAY_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.READ_THROUGHPUT_INDEX ) == 100000, "THROUGHPUT_INDEX" );
        }

        /// <summary>
        /// The write-side twin of TestTableUpdate1: write time and size replace read time and size,
        /// and the same 7000 × 1000000 / 70000 = 100000 is expected in the write throughput column.
        /// </summary>
        private static void TestTableWriteThroughput()
        {
            Table table = new Table();

            // row 0
            Table.Row row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 1000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 5000 );
            row.SetInt64( Table.Row.WRITE_TIME_INDEX, 70000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 40000 );
            row.SetInt64( Table.Row.WRITE_SIZE_INDEX, 7000 );
            table.Rows.Add( row );

            // row 1
            row = new Table.Row();
            row.SetInt64( Table.Row.TIME_INDEX, 2000000 );
            row.SetInt64( Table.Row.SEEK_TIME_INDEX, 2500 );
            row.SetInt64( Table.Row.WRITE_TIME_INDEX, 35000 );
            row.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 20000 );
            table.Rows.Add( row );

            // Update
            table.Update();

            // Write time counts like read time for idle: 1000000 − (5000 + 70000) = 925000.
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.IDLE_TIME_INDEX ) == 1000000 - ( 5000 + 70000 ) );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.DELAY_TIME_INDEX ) == 0 );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.WRITE_THROUGHPUT_INDEX ) == 100000 );
        }

        /// <summary>
        /// Two reads of the same file, covering bytes 0–9 and 5–14, overlap on bytes 5–9.
        /// </summary>
        private static void TestTableDuplicateRead()
        {
            Table table = new Table();

            // row 0
            Table.Row row = new Table.Row();
            row.SetString( Table.Row.FILE_INDEX, "FILE" );
            row.SetInt64( Table.Row.OFFSET_INDEX, 0 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 10 );
            table.Rows.Add( row );

            // row 1
            row = new Table.Row();
            row.SetString( Table.Row.FILE_INDEX, "FILE" );
            row.SetInt64( Table.Row.OFFSET_INDEX, 5 );
            row.SetInt64( Table.Row.READ_SIZE_INDEX, 10 );
            table.Rows.Add( row );

            // Update
            table.Update();

            long duplicateBytes, duplicateMin, duplicateMax;
            Table.CalculateDuplicateInfo( table, out duplicateBytes, out duplicateMin, out duplicateMax, Table.CalculateDuplicateInfoType.Read );
            
            // Five bytes are read twice. The expected min of 1 and max of 2 match the bytes read
            // once (0–4 and 10–14) and twice (5–9).
            Assert.Condition( duplicateBytes == 5, "duplicateReadBytes == 5" );
            Assert.Condition( duplicateMin == 1, "duplicateReadMin == 1" );
            Assert.Condition( duplicateMax == 2, "duplicateReadMax == 2" );
        }

        /// <summary>
        /// Same overlap on the write columns, counted with the Write option; read sizes are left
        /// unset.
        /// </summary>
        private static void TestTableDuplicateWrite()
        {
            Table table = new Table();

            // row 0
            Table.Row row = new Table.Row();
            row.SetString( Table.Row.FILE_INDEX, "FILE" );
            row.SetInt64( Table.Row.OFFSET_INDEX, 0 );
            row.SetInt64( Table.Row.WRITE_SIZE_INDEX, 10 );
            table.Rows.Add( row );

            // row 1
            row = new Table.Row();
            row.SetString( Table.Row.FILE_INDEX, "FILE" );
            row.SetInt64( Table.Row.OFFSET_INDEX, 5 );
            row.SetInt64( Table.Row.WRITE_SIZE_INDEX, 10 );
            table.Rows.Add( row );

            // Update
            table.Update();

            long duplicateBytes, duplicateMin, duplicateMax;
            Table.CalculateDuplicateInfo( table, out duplicateBytes, out duplicateMin, out duplicateMax, Table.CalculateDuplicateInfoType.Write );

            Assert.Condition( duplicateBytes == 5, "duplicateWriteBytes == 5" );
            Assert.Condition( duplicateMin == 1, "duplicateWriteMin == 1" );
            Assert.Condition( duplicateMax == 2, "duplicateWriteMax == 2" );
        }

        /// <summary>
        /// Fills every column on a read row and a write row, writes the table to an XML node and
        /// reads it into a new Table. Update is not called before writing.
        /// </summary>
        private static void TestTableReadAndWrite()
        {
            Table table = new Table();

            // a read row
            Table.Row row0 = new Table.Row();
            row0.SetInt64( Table.Row.TYPE_INDEX, 0 );
            row0.SetString( Table.Row.TAG_INDEX, "READ_TAG" );
            row0.SetString( Table.Row.DEVICE_INDEX, "READ:" );
            row0.SetString( Table.Row.ARCHIVE_INDEX, "READ_ARCHIVE" );
            row0.SetString( Table.Row.FILE_INDEX, "READ_FILE" );
            row0.SetInt64( Table.Row.TIME_INDEX, 1000 );
            row0.SetInt64( Table.Row.SEEK_TIME_INDEX, 200 );
            row0.SetInt64( Table.Row.READ_TIME_INDEX, 600 );
            row0.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 900 );
            row0.SetInt64( Table.Row.LAYER_INDEX, 1 );
            row0.SetInt64( Table.Row.LOCATION_INDEX, 1024 );
            row0.SetInt64( Table.Row.OFFSET_INDEX, 512 );
            row0.SetInt64( Table.Row.READ_SIZE_INDEX, 256 );
            table.Rows.Add( row0 );

            // a write row
            Table.Row row1 = new Table.Row();
            row1.SetInt64( Table.Row.TYPE_INDEX, 1 );
            row1.SetString( Table.Row.TAG_INDEX, "WRITE_TAG" );
            row1.SetString( Table.Row.DEVICE_INDEX, "WRITE:" );
            row1.SetString( Table.Row.ARCHIVE_INDEX, "WRITE_ARCHIVE" );
            row1.SetString( Table.Row.FILE_INDEX, "WRITE_FILE" );
            row1.SetInt64( Table.Row.TIME_INDEX, 2000 );
            row1.SetInt64( Table.Row.SEEK_TIME_INDEX, 150 );
            row1.SetInt64( Table.Row.READ_TIME_INDEX, 450 );
            row1.SetInt64( Table.Row.ACTUAL_TIME_INDEX, 700 );
            row1.SetInt64( Table.Row.LAYER_INDEX, 2 );
            row1.SetInt64( Table.Row.LOCATION_INDEX, 512 );
            row1.SetInt64( Table.Row.OFFSET_INDEX, 1024 );
            row1.SetInt64( Table.Row.READ_SIZE_INDEX, 2048 );
            row1.SetInt64( Table.Row.WRITE_TIME_INDEX, 50 );
            row1.SetInt64( Table.Row.WRITE_SIZE_INDEX, 4096 );
            table.Rows.Add( row1 );

            // XML
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // The node is created but never appended to the document; FromXmlNode reads it
            // directly.
            System.Xml.XmlNode xmlElement = table.ToXmlNode( document );

            // load
            Table readTable = new Table();
            readTable.FromXmlNode( xmlElement );

            Assert.Condition( readTable.Rows.Count == 2, "readTable.Rows.Count != 2" );

            // read row
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.TYPE_INDEX ) == 0, "READ - EVENT_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetString( Table.Row.TAG_INDEX ) == "READ_TAG", "READ - TAG_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) == "READ:", "READ - DEVICE_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) == "READ_ARCHIVE", "READ - ARCHIVE_FILE_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "READ_FILE", "READ - FILE_INDEX" );
            // Start times come back shifted so the first row starts at 0: 1000 becomes 0 here and
            // 2000 becomes 1000 below. Durations, sizes and strings keep their values.
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.TIME_INDEX ) == 0, "READ - TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.SEEK_TIME_INDEX ) == 200, "READ - SEEK_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.READ_TIME_INDEX ) == 600, "READ - READ_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.ACTUAL_TIME_INDEX ) == 900, "READ - ACTUAL_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.LAYER_INDEX ) == 1, "READ - LAYER_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.LOCATION_INDEX ) == 1024, "READ - LOCATION_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.OFFSET_INDEX ) == 512, "READ - READ_OFFSET_INDEX" );
            Assert.Condition( readTable.Rows[ 0 ].GetInt64( Table.Row.READ_SIZE_INDEX ) == 256, "READ - READ_SIZE_INDEX" );

            // write row
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.TYPE_INDEX ) == 1, "WRITE - EVENT_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetString( Table.Row.TAG_INDEX ) == "WRITE_TAG", "WRITE - TAG_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetString( Table.Row.DEVICE_INDEX ) == "WRITE:", "WRITE - DEVICE_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetString( Table.Row.ARCHIVE_INDEX ) == "WRITE_ARCHIVE", "WRITE - ARCHIVE_FILE_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetString( Table.Row.FILE_INDEX ) == "WRITE_FILE", "WRITE - FILE_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.TIME_INDEX ) == 1000, "WRITE - TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.SEEK_TIME_INDEX ) == 150, "WRITE - SEEK_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.READ_TIME_INDEX ) == 450, "WRITE - READ_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.ACTUAL_TIME_INDEX ) == 700, "WRITE - ACTUAL_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.LAYER_INDEX ) == 2, "WRITE - LAYER_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.LOCATION_INDEX ) == 512, "WRITE - LOCATION_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.OFFSET_INDEX ) == 1024, "WRITE - READ_OFFSET_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.READ_SIZE_INDEX ) == 2048, "WRITE - READ_SIZE_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.WRITE_TIME_INDEX ) == 50, "WRITE - WRITE_TIME_INDEX" );
            Assert.Condition( readTable.Rows[ 1 ].GetInt64( Table.Row.WRITE_SIZE_INDEX ) == 4096, "WRITE - WRITE_SIZE_INDEX" );
        }

        /// <summary>
        /// GetUniqueStrings on an empty table is expected to return an empty list that Count can be
        /// read from.
        /// </summary>
        private static void TestTableUnique()
        {
            Table table = new Table();

            System.Collections.Generic.List<string> names = table.GetUniqueStrings( Table.Row.DEVICE_INDEX );
            Assert.Condition( names.Count == 0, "deviceNames.Count == 0" );

            Table.Row row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "B:" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "C:" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "B:" );
            table.Rows.Add( row );

            // The five rows A:, B:, A:, C:, B: give three distinct names; their order is not
            // checked.
            names = table.GetUniqueStrings( Table.Row.DEVICE_INDEX );
            Assert.Condition( names.Count == 3, "deviceNames.Count == 3" );
        }
        /// <summary>
        /// Five rows spread over four device/archive/file paths, with the first two rows identical.
        /// GetPerPathTables is expected to give one table per path.
        /// </summary>
        private static void TestTablePerPath()
        {
            Table table = new Table();

            // 4 unique path rows
            Table.Row row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "A0.big" );
            row.SetString( Table.Row.FILE_INDEX, "F0.fil" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "A0.big" );
            row.SetString( Table.Row.FILE_INDEX, "F0.fil" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "A:" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "A1.big" );
            row.SetString( Table.Row.FILE_INDEX, "F0.fil" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "B:" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "B0.big" );
            row.SetString( Table.Row.FILE_INDEX, "F0.fil" );
            table.Rows.Add( row );
            row = new Table.Row();
            row.SetString( Table.Row.DEVICE_INDEX, "B:" );
            row.SetString( Table.Row.ARCHIVE_INDEX, "B0.big" );
            row.SetString( Table.Row.FILE_INDEX, "F1.fil" );
            table.Rows.Add( row );

            System.Collections.Generic.List<Table> tables = table.GetPerPathTables();

            // The loop identifies each table by its first row. Any table whose path is not one of
            // the four expected fails with that path in the message.
            Assert.Condition( tables.Count == 4 );

            int sum = 0;
            foreach( Table outputTable in tables )
            {
                if( outputTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) == "A:" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) == "A0.big" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "F0.fil" )
                {
                    // This is the only path with two rows.
                    Assert.Condition( outputTable.Rows.Count == 2 );
                    sum++;
                }
                else if(
                    outputTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) == "A:" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) == "A1.big" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "F0.fil" )
                {
                    Assert.Condition( outputTable.Rows.Count == 1 );
                    sum++;
                }
                else if(
                    outputTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) == "B:" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) == "B0.big" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "F0.fil" )
                {
                    Assert.Condition( outputTable.Rows.Count == 1 );
                    sum++;
                }
                else if(
                    outputTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) == "B:" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) == "B0.big" &&
                    outputTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "F1.fil" )
                {
                    Assert.Condition( outputTable.Rows.Count == 1 );
                    sum++;
                }
                else
                {
                    Assert.Condition( false, "Device = " +
                        outputTable.Rows[ 0 ].GetString( Table.Row.DEVICE_INDEX ) +
                        ", Archive = " +
                        outputTable.Rows[ 0 ].GetString( Table.Row.ARCHIVE_INDEX ) +
                        ", File = " +
                        outputTable.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) );
                }
            }

            // sum counts the tables that matched one of the four expected paths.
            Assert.Condition( sum == 4 );       // all 4 unique paths should be found

            // split per device, after a row with no device
            table.Rows.Insert( 0, new Table.Row() );
            // The inserted row has no device set. Split by device is expected to put it in a group
            // of its own beside A: and B:, giving 3.
            Assert.Condition( table.Split( Table.Row.DEVICE_INDEX ).Count == 3, "split per device" );
        }

        /// <summary>
        /// Check is expected to tell the sample log from the broken one. LoadTable on the sample
        /// gives one row, with start time 0 and the other values written in that file.
        /// </summary>
        private static void TestXBOX360ProfileLoader()
        {
            Assert.Condition( XBOX360ProfileLoader.Check( "testdata/profile_xbox360_0.txt" ), "XBOX360ProfileLoader.Check == true" );

            Assert.Condition( !XBOX360ProfileLoader.Check( "testdata/broken_profile_xbox360_0.txt" ), "XBOX360ProfileLoader.Check == false" );

            Table table = XBOX360ProfileLoader.LoadTable( "testdata/profile_xbox360_0.txt" );

            Assert.Condition( table.Rows.Count == 1, "table.Rows.Count == 1" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.TIME_INDEX ) == 0, "TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.SEEK_TIME_INDEX ) == 2222222, "SEEK_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.READ_TIME_INDEX ) == 3333333, "READ_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.LAYER_INDEX ) == 4, "LAYER_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.LOCATION_INDEX ) == 1137776640, "LOCATION_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.READ_SIZE_INDEX ) == 1592887296, "READ_SIZE_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetInt64( Table.Row.ACTUAL_TIME_INDEX ) == 88888888, "ACTUAL_TIME_INDEX" );
            Assert.Condition( table.Rows[ 0 ].GetString( Table.Row.FILE_INDEX ) == "99999999999999999999999999999999999999999999999999999999999999999999999", "FILE_INDEX" );

            {
                // A second sample file is expected to give two rows.
                table = XBOX360ProfileLoader.LoadTable( "testdata/profile_xbox360_6.txt" );
                Assert.Condition( table.Rows.Count == 2, "table.Rows.Count == 2" );
            }
        }
    }
}
