/*
 * Draws read and write throughput over time as step lines, built on the Graph base class. The
 * overrides supply what the base class asks for: time-based X steps, byte-sized Y steps, a Y range
 * from the largest throughput in the table and a height no less than the width. DrawGraph maps
 * each filtered row's time to X through mXAxisStart and XAxisRange, and its throughput to Y
 * through YAxisRange. Rows that also appear in the selected table are drawn with brighter, thicker
 * pens.
 */
using System.Collections.Generic;
using System.Drawing;

namespace FileProfileAnalyzer
{
    class ThroughputGraph : Graph
    {
        public ThroughputGraph()
        {
            // 1024 * 1024 is handed to the base class through mYAxisScale; the legend entries use
            // the active colours.
            mYAxisScale = 1024 * 1024;
            mLegendItems.Add(new LegendItem("Read Throughput", sActiveReadColor));
            mLegendItems.Add(new LegendItem("Write Throughput", sActiveWriteColor));
        }

        protected override void DetermineXAxisSteps(long range, out long fineStep, out long coarseStep)
        {
            Graph.DetermineAxisTimeSteps(range, out fineStep, out coarseStep);
        }

        protected override void DetermineYAxisSteps(long range, out long fineStep, out long coarseStep)
        {
            // Picks grid spacing by range in powers of 1024. For example, a range of 102,400 is at
            // most 128 << 10, which gives a fine step of 4 << 10 and a coarse step of 16 << 10.
            // Ranges above 128 << 20 use 100 << 20 and 1000 << 20.
            if (range <= (16L << 10)) { fineStep = 1L << 10; coarseStep = 2L << 10; } else
            if (range <= (128L << 10)) { fineStep = 4L << 10; coarseStep = 16L << 10; } else
            if (range <= (1L << 20)) { fineStep = 32L << 10; coarseStep = 128L << 10; } else
            if (range <= (16L << 20)) { fineStep = 1L << 20; coarseStep = 2L << 20; } else
            if (range <= (128L << 20)) { fineStep = 4L << 20; coarseStep = 16L << 20; } else
                { fineStep = 100L << 20; coarseStep = 1000L << 20; } 
        }

        protected override void DetermineHeight(ref int graphWidth, ref int graphHeight)
        {
            // Makes the plot at least as tall as it is wide; an area that is already taller is
            // left unchanged.
            if (graphWidth > graphHeight)
            {
                graphHeight = graphWidth;
            }
        }

        protected override void DetermineYAxisRange(Table table, out long start, out long end)
        {
            // Y starts at 0 and end only grows, so an empty table, or one with only negative
            // values, gives an end of 0.
            start = 0;
            end = 0;
            
            // Scans every row, not only the filtered ones, so the scale stays the same when the
            // filters change.
            for (int i = 0; i < table.Rows.Count; ++i)
            {
                long read = table.Rows[i].GetInt64(Table.Row.READ_THROUGHPUT_INDEX);
                if(read > end)
                {
                    end = read;
                }
               
                long write = table.Rows[i].GetInt64(Table.Row.WRITE_THROUGHPUT_INDEX);
                if(write > end)
                {
                    end = write;
                }
            }

            // Increase a bit to make the graph bigger than nessesary in the y axis
            end = (long)(end * 1.005);
        }

        protected override void DrawGraph(Graphics graphics, int x, int y, int width, int height, Table table, List<Table.Row.IFilter> filters, Table selected)
        {
            if(width <= 0 || height <= 0)
            {
                return;
            }
            
            long graphWidth = width;
            long graphHeight = height;

            Pen[] readPens = new Pen[2];
            readPens[0] = new Pen(sInactiveReadColor, 2);
            readPens[1] = new Pen(sActiveReadColor, 3);
            
            Pen[] writePens = new Pen[2];
            writePens[0] = new Pen(sInactiveWriteColor, 2);
            writePens[1] = new Pen(sActiveWriteColor, 3);
            
            for (int i = 0; i < table.Rows.Count; ++i)
            {
                if (table.Rows[i].Filter(filters))
                {
                    int penIndex = 0;

                    // Selection uses reference equality, so a row counts as selected only if the
                    // same Row object is in selected; each drawn row scans all of selected.
                    for (int s = 0; s < selected.Rows.Count; s++)
                    {
                        if (object.ReferenceEquals(table.Rows[i], selected.Rows[s]))
                        {
                            penIndex = 1;
                            break;
                        }
                    }

                    // Draw a line between this row and the next
                    long time = table.Rows[i].GetInt64(Table.Row.TIME_INDEX);
                    // A segment runs to the next row's time; the last row uses its ACTUAL_TIME
                    // value instead.
                    long duration;
                    if (i < table.Rows.Count - 1)
                    {
                        duration = table.Rows[i + 1].GetInt64(Table.Row.TIME_INDEX) - time;
                    }
                    else
                    {
                        duration = table.Rows[i].GetInt64(Table.Row.ACTUAL_TIME_INDEX);
                    }

                    // Draw read throughput
                    long timeB = time + duration;
                    
                    // Multiplying before dividing in long arithmetic keeps pixel precision. For
                    // example, start 1,000,000, range 2,000,000, width 400 and time 1,500,000 give
                    // 500,000 * 400 / 2,000,000 = 100.
                    int xPosA = (int)(((time - mXAxisStart) * graphWidth) / XAxisRange);
                    int xPosB = (int)(((timeB - mXAxisStart) * graphWidth) / XAxisRange);

                    long read1 = table.Rows[i].GetInt64(Table.Row.READ_THROUGHPUT_INDEX);
                    
                    // The next row's value is used even if that row fails the filters. On the last
                    // row read2 equals read1, so the vertical segment has zero length.
                    long read2;
                    if(i < table.Rows.Count - 1)
                    {
                        read2 = table.Rows[i+1].GetInt64(Table.Row.READ_THROUGHPUT_INDEX);
                    }
                    else
                    {
                        read2 = read1;
                    }

                    // Y grows downward, so a value of 0 maps to graphHeight - 1 at the bottom. For
                    // example, height 200, range 1000 and value 500 give 199 - 100 = 99. A
                    // negative value would land below the area, so the result is clamped to height
                    // - 1.
                    int yPosRead1 = (int)(graphHeight - 1 - ((read1 * graphHeight) / YAxisRange));
                    if (yPosRead1 > height - 1)
                    {
                        yPosRead1 = height - 1;
                    }
                    int yPosRead2 = (int)(graphHeight - 1 - ((read2 * graphHeight) / YAxisRange));
                    if (yPosRead2 > height - 1)
                    {
                        yPosRead2 = height - 1;
                    }

                    // Draws a horizontal line at this row's value out to xPosB, then a vertical
                    // line at xPosB to the next row's value, which forms one step.
                    graphics.DrawLine(readPens[penIndex], xPosA + x, yPosRead1 + y, xPosB + x, yPosRead1 + y);
                    graphics.DrawLine(readPens[penIndex], xPosB + x, yPosRead1 + y, xPosB + x, yPosRead2 + y);
                    
                    // Draw write throughput
                    long write1 = table.Rows[i].GetInt64(Table.Row.WRITE_THROUGHPUT_INDEX);
                    
                    long write2;
                    if(i < table.Rows.Count - 1)
                    {
                        write2 = table.Rows[i+1].GetInt64(Table.Row.WRITE_THROUGHPUT_INDEX);
                    }
                    else
                    {
                        write2 = write1;
                    }

                    int yPosWrite1 = (int)(graphHeight - 1 - ((write1 * graphHeight) / YAxisRange));
                    if (yPosWrite1 > height - 1)
                    {
                        yPosWrite1 = height - 1;
                    }
                    int yPosWrite2 = (int)(graphHeight - 1 - ((write2 * graphHeight) / YAxisRange));
                    if (yPosWrite2 > height - 1)
                    {
                        yPosWrite2 = height - 1;
                    }

                    graphics.DrawLine(writePens[penIndex], xPosA + x, yPosWrite1 + y, xPosB + x, yPosWrite1 + y);
                    graphics.DrawLine(writePens[penIndex], xPosB + x, yPosWrite1 + y, xPosB + x, yPosWrite2 + y);
                }
            }

            // The pens are created on every call and released here.
            readPens[0].Dispose();
            readPens[1].Dispose();
            writePens[0].Dispose();
            writePens[1].Dispose();
        }

        private static Color sInactiveReadColor = Color.FromArgb(0, 128, 0);
        private static Color sActiveReadColor = Color.FromArgb(0, 255, 0);
        private static Color sInactiveWriteColor = Color.FromArgb(128, 128, 0);
        private static Color sActiveWriteColor = Color.FromArgb(255, 255, 0);
    }
}
