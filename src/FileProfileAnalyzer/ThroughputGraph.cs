using System.Collections.Generic;
using System.Drawing;

namespace FileProfileAnalyzer
{
    class ThroughputGraph : Graph
    {
        public ThroughputGraph()
        {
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
            if (range <= (16L << 10)) { fineStep = 1L << 10; coarseStep = 2L << 10; } else
            if (range <= (128L << 10)) { fineStep = 4L << 10; coarseStep = 16L << 10; } else
            if (range <= (1L << 20)) { fineStep = 32L << 10; coarseStep = 128L << 10; } else
            if (range <= (16L << 20)) { fineStep = 1L << 20; coarseStep = 2L << 20; } else
            if (range <= (128L << 20)) { fineStep = 4L << 20; coarseStep = 16L << 20; } else
                { fineStep = 100L << 20; coarseStep = 1000L << 20; } 
        }

        protected override void DetermineHeight(ref int graphWidth, ref int graphHeight)
        {
            if (graphWidth > graphHeight)
            {
                graphHeight = graphWidth;
            }
        }

        protected override void DetermineYAxisRange(Table table, out long start, out long end)
        {
            start = 0;
            end = 0;
            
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
            
            long graphWidth = (long)width;
            long graphHeight = (long)height;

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
                    int selectedIndexCount = 0;

                    for (int s = 0; s < selected.Rows.Count; s++)
                    {
                        if (object.ReferenceEquals(table.Rows[i], selected.Rows[s]))
                        {
                            selectedIndexCount = 1;
                            break;
                        }
                    }

                    // Draw a line between this row and the next
                    long time = table.Rows[i].GetInt64(Table.Row.TIME_INDEX);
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
                    long timeA = table.Rows[i].GetInt64(Table.Row.TIME_INDEX);
                    long timeB = timeA + duration;
                    
                    int xPosA = (int)(((timeA - mXAxisStart) * graphWidth) / XAxisRange);
                    int xPosB = (int)(((timeB - mXAxisStart) * graphWidth) / XAxisRange);

                    long timeT1 = table.Rows[i].GetInt64(Table.Row.READ_THROUGHPUT_INDEX);
                    
                    long timeT2;
                    if(i < table.Rows.Count - 1)
                    {
                        timeT2 = table.Rows[i+1].GetInt64(Table.Row.READ_THROUGHPUT_INDEX);
                    }
                    else
                    {
                        timeT2 = timeT1;
                    }

                    int yPosT1 = (int)(graphHeight - 1 - ((timeT1 * graphHeight) / YAxisRange));
                    if (yPosT1 > height - 1)
                    {
                        yPosT1 = height - 1;
                    }
                    int yPosT2 = (int)(graphHeight - 1 - ((timeT2 * graphHeight) / YAxisRange));
                    if (yPosT2 > height - 1)
                    {
                        yPosT2 = height - 1;
                    }

                    graphics.DrawLine(readPens[selectedIndexCount], xPosA + x, yPosT1 + y, xPosB + x, yPosT1 + y);
                    graphics.DrawLine(readPens[selectedIndexCount], xPosB + x, yPosT1 + y, xPosB + x, yPosT2 + y);
                    
                    // Draw write throughput
                    long timeB1 = table.Rows[i].GetInt64(Table.Row.WRITE_THROUGHPUT_INDEX);
                    
                    long timeB2;
                    if(i < table.Rows.Count - 1)
                    {
                        timeB2 = table.Rows[i+1].GetInt64(Table.Row.WRITE_THROUGHPUT_INDEX);
                    }
                    else
                    {
                        timeB2 = timeB1;
                    }

                    int yPosB1 = (int)(graphHeight - 1 - ((timeB1 * graphHeight) / YAxisRange));
                    if (yPosB1 > height - 1)
                    {
                        yPosB1 = height - 1;
                    }
                    int yPosB2 = (int)(graphHeight - 1 - ((timeB2 * graphHeight) / YAxisRange));
                    if (yPosB2 > height - 1)
                    {
                        yPosB2 = height - 1;
                    }

                    graphics.DrawLine(writePens[selectedIndexCount], xPosA + x, yPosB1 + y, xPosB + x, yPosB1 + y);
                    graphics.DrawLine(writePens[selectedIndexCount], xPosB + x, yPosB1 + y, xPosB + x, yPosB2 + y);
                }
            }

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
