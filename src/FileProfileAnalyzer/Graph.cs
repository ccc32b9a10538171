using System;
using System.Collections.Generic;
using System.Drawing;

namespace FileProfileAnalyzer
{
    // The base class of the graphs: draws the background, the grid, the axis labels and the legend,
    // and leaves the plot inside the axes to the derived class
    public abstract class Graph
    {
        private const int LEFT_MARGIN = 60;
        private const int RIGHT_MARGIN = 30;
        private const int TOP_MARGIN = 30;
        private const int BOTTOM_MARGIN = 30;

        protected long mXAxisStart;
        protected long mXAxisEnd;
        protected long mYAxisStart;
        protected long mYAxisEnd;
        protected long mYAxisScale = 1;
        protected List<LegendItem> mLegendItems = new List<LegendItem>();

        private int mGraphWidth;

        private static Font sFont = new Font(FontFamily.GenericSansSerif, 8);
        private static Pen sFinePen = new Pen(Color.FromArgb(232, 232, 232));
        private static Pen sCoarsePen = new Pen(Color.FromArgb(176, 176, 176));

        #region - Public Methods -

        // The height of the whole graph in an area of the given size
        public int GetHeight(int width, int height)
        {
            int graphWidth, graphHeight;
            GetGraphSize(width, height, out graphWidth, out graphHeight);

            // DetermineHeight may return more than the area holds, so this can exceed the given
            // height.
            return graphHeight + TOP_MARGIN + BOTTOM_MARGIN;
        }

        // Draws the rows of the table that pass the filters into an area of the given size, the selected rows highlighted
        public void Draw(Graphics graphics, int width, int height, Table table, List<Table.Row.IFilter> filters, Table selected)
        {
            int graphWidth, graphHeight;
            GetGraphSize(width, height, out graphWidth, out graphHeight);
            mGraphWidth = graphWidth;

            graphics.Clear(Color.White);
            // The legend is drawn before the early return, so it shows even with no rows or no
            // room.
            DrawLegend(graphics);

            if (table.Rows.Count == 0 || graphWidth <= 0 || graphHeight <= 0)
            {
                return;
            }

            // The axis ranges must be set before DrawGrid and DrawGraph, which read them.
            table.GetTimeRange(out mXAxisStart, out mXAxisEnd);
            DetermineYAxisRange(table, out mYAxisStart, out mYAxisEnd);

            DrawGrid(graphics, true, graphWidth, graphHeight);
            DrawGrid(graphics, false, graphWidth, graphHeight);
            // The frame is drawn after the grids so it lies on top of their end lines.
            graphics.DrawRectangle(Pens.Black, LEFT_MARGIN, TOP_MARGIN, graphWidth, graphHeight);
            graphics.DrawString("ms", sFont, Brushes.Black, LEFT_MARGIN + graphWidth + 4, TOP_MARGIN + graphHeight + 2);

            DrawGraph(graphics, LEFT_MARGIN, TOP_MARGIN, graphWidth, graphHeight, table, filters, selected);
        }

        // The time at the X position of the area last drawn
        public long GetTime(int x)
        {
            // Maps a pixel back to a time using the width kept by the last Draw, and Max keeps a
            // zero width from dividing by zero. For example, a start of 0, a range of 10000 and a
            // width of 500 put x = 310 at (310 - 60) * 10000 / 500 = 5000.
            return mXAxisStart + (x - LEFT_MARGIN) * XAxisRange / Math.Max(mGraphWidth, 1);
        }

        // Fine and coarse steps for a time range in microseconds: the coarse step 1, 2 or 5 times a power of ten
        // milliseconds, ten at most over the range, in five fine steps
        public static void DetermineAxisTimeSteps(long range, out long fineStep, out long coarseStep)
        {
            long power = 1000;
            coarseStep = power;

            // A range of 35000 widens the coarse step from 1000 to 2000 to 5000 and stops there,
            // since 50000 is not below 35000. This gives a fine step of 1000. A range of 10000 or
            // less, zero included, keeps 1000 and 200.
            while (coarseStep * 10 < range)
            {
                if (coarseStep == power) { coarseStep = 2 * power; } else
                if (coarseStep == 2 * power) { coarseStep = 5 * power; } else
                    { power *= 10; coarseStep = power; }
            }

            fineStep = coarseStep / 5;
        }

        #endregion

        //--------------------
        #region - Protected Methods -

        protected abstract void DetermineXAxisSteps(long range, out long fineStep, out long coarseStep);

        protected abstract void DetermineYAxisSteps(long range, out long fineStep, out long coarseStep);

        protected abstract void DetermineYAxisRange(Table table, out long start, out long end);

        protected abstract void DrawGraph(Graphics graphics, int x, int y, int width, int height, Table table, List<Table.Row.IFilter> filters, Table selected);

        // Lets the graph change the size of its plot; the graph scrolls when it is taller than its area
        protected virtual void DetermineHeight(ref int graphWidth, ref int graphHeight)
        {
        }

        protected long XAxisRange
        {
            // An empty range counts as 1 so the divisions by it never divide by zero.
            get { return (mXAxisEnd != mXAxisStart) ? mXAxisEnd - mXAxisStart : 1; }
        }

        protected long YAxisRange
        {
            get { return (mYAxisEnd != mYAxisStart) ? mYAxisEnd - mYAxisStart : 1; }
        }

        #endregion

        //--------------------
        #region - Private Methods -

        // The size of the plot inside the axis margins of an area, as the graph determines it
        private void GetGraphSize(int width, int height, out int graphWidth, out int graphHeight)
        {
            graphWidth = width - LEFT_MARGIN - RIGHT_MARGIN;
            graphHeight = height - TOP_MARGIN - BOTTOM_MARGIN;
            DetermineHeight(ref graphWidth, ref graphHeight);
        }

        // The grid lines of one axis, with labels at the coarse steps: X in ms, Y in units of mYAxisScale
        private void DrawGrid(Graphics graphics, bool xAxis, int graphWidth, int graphHeight)
        {
            long start = xAxis ? mXAxisStart : mYAxisStart;
            long range = xAxis ? XAxisRange : YAxisRange;
            int size = xAxis ? graphWidth : graphHeight;
            long fineStep, coarseStep;

            if (xAxis)
            {
                DetermineXAxisSteps(range, out fineStep, out coarseStep);
            }
            else
            {
                DetermineYAxisSteps(range, out fineStep, out coarseStep);
            }

            // lines closer than 4 pixels are left out
            long step = fineStep;
            // step * size / range is the spacing in pixels. A fine step of 200 over a range of
            // 10000 in 100 pixels is 2 pixels apart, so it becomes 2000.
            while (step * size < range * 4)
            {
                step *= 10;
            }

            StringFormat format = new StringFormat();
            format.Alignment = xAxis ? StringAlignment.Center : StringAlignment.Far;

            // Starts at the multiple of step at or below start so the lines fall on round values.
            // The loop then skips any value before start.
            for (long value = start - (start % step); value <= start + range; value += step)
            {
                if (value < start)
                {
                    continue;
                }

                int position = (int)((value - start) * size / range);
                // Only multiples of the coarse step get the darker pen and a label.
                bool coarse = (value % coarseStep) == 0;
                Pen pen = coarse ? sCoarsePen : sFinePen;

                if (xAxis)
                {
                    int x = LEFT_MARGIN + position;
                    graphics.DrawLine(pen, x, TOP_MARGIN, x, TOP_MARGIN + graphHeight);

                    if (coarse)
                    {
                        // X values are in microseconds, so the label shows whole milliseconds to
                        // match the "ms" unit.
                        graphics.DrawString(Table.Row.Int64ToString(value / 1000), sFont, Brushes.Black, x, TOP_MARGIN + graphHeight + 4, format);
                    }
                }
                else
                {
                    // Y grows upward. The -1 puts the line for start just above the bottom border.
                    int y = TOP_MARGIN + graphHeight - 1 - position;
                    graphics.DrawLine(pen, LEFT_MARGIN, y, LEFT_MARGIN + graphWidth, y);

                    if (coarse)
                    {
                        // Right-aligned 4 pixels left of the plot, and raised 6 pixels to sit
                        // about level with its line.
                        graphics.DrawString((value / (double)mYAxisScale).ToString("0.##"), sFont, Brushes.Black, LEFT_MARGIN - 4, y - 6, format);
                    }
                }
            }

            format.Dispose();
        }

        private void DrawLegend(Graphics graphics)
        {
            float x = LEFT_MARGIN;

            foreach (LegendItem item in mLegendItems)
            {
                using (Brush brush = new SolidBrush(item.Color))
                {
                    graphics.FillRectangle(brush, x, 10, 10, 10);
                }

                graphics.DrawString(item.Text, sFont, Brushes.Black, x + 14, 8);
                // Each entry takes a 10-pixel swatch plus a 4-pixel gap, then its text, then 16
                // pixels before the next.
                x += 14 + graphics.MeasureString(item.Text, sFont).Width + 16;
            }
        }

        #endregion

        //--------------------
        #region - Nested Classes -

        protected class LegendItem
        {
            public string Text;
            public Color Color;

            public LegendItem(string text, Color color)
            {
                Text = text;
                Color = color;
            }
        }

        #endregion
    }
}
