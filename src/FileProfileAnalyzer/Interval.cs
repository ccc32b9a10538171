/*
 * Turns a list of possibly overlapping intervals into consecutive segments, each tagged with how
 * many input intervals cover it. CreateIntervalAndCount splits every interval into a start point
 * and an end point, sorts them by location and sweeps them in order, keeping a running overlap
 * count. An IntervalAndCount is emitted for the span between adjacent points whenever that count
 * is positive.
 */
using System;
using System.Collections.Generic;

namespace FileProfileAnalyzer
{
    public class Interval
    {
        public long start;
        public long end;

        

        public Interval( long start, long end)
        {

            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Example: [0,10] and [5,15] give points 0, 5, 10 and 15, and yield (0,5,1), (5,10,2) and
        /// (10,15,1); an empty list yields an empty result.
        /// </summary>
        public static List<IntervalAndCount> CreateIntervalAndCount(List<Interval> intervals)
        {
            List<IntervalAndCount> result = new List<IntervalAndCount>();

            List<IntervalPoint> intervalPoint = CreateIntervalPoints(intervals);

            intervalPoint.Sort(CompareIntervalPoints);

            long count = 0;
            long currentLocation = 0;

            foreach( IntervalPoint p in intervalPoint)
            {
                // Emits the span since the previous point only when it has non-zero length and is
                // covered, so gaps and coinciding points produce nothing.
                if( currentLocation != p.location && count > 0)
                {
                    result.Add(new IntervalAndCount(currentLocation, p.location, count));
                }
                if( p.type == IntervalPoint.Type.Start)
                {
                    count++;
                    currentLocation = p.location;
                }

                else
                {
                    count--;
                    currentLocation = p.location;
                }
            }

            return result;

           
        }
        /// <summary>
        /// Orders by location alone; the point type plays no part when locations are equal.
        /// </summary>
        private static int CompareIntervalPoints(IntervalPoint lhs, IntervalPoint rhs)
        {
            if( lhs.location < rhs.location)
            {
                return -1;
            }
            if( lhs.location > rhs.location)
            {
                return 1;
            }
            return 0;
        }
        private class IntervalPoint
        {
            public enum Type {Start, End};
            public long location;
            public Type type;
            public IntervalPoint(long l, Type t)
            {
                this.location = l;
                this.type = t;
            }
        }
        private static List<IntervalPoint> CreateIntervalPoints( List<Interval> intervals)
        {
            List<IntervalPoint> result = new List<IntervalPoint>();

            foreach( Interval i in intervals)
            {
                result.Add(new IntervalPoint(i.start, IntervalPoint.Type.Start));
                result.Add(new IntervalPoint(i.end, IntervalPoint.Type.End));
            }

            return result;
        }


       

    }
}
