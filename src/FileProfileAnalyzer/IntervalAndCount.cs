/*
 * An Interval extended with the number of source intervals overlapping that span.
 */
namespace FileProfileAnalyzer
{
    public class IntervalAndCount : Interval
    {
        public long count;
        
        public IntervalAndCount( long start, long end, long count) : base(start, end)
        {
            this.count = count;
        }

    }
}
