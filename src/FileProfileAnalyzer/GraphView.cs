/*
 * Pairs one graph with a list of row filters, both exposed as plain settable properties.
 */
using System.Collections.Generic;

namespace FileProfileAnalyzer
{
    // A class managing all relevant information for the graphs
    public class GraphView
    {
        private Graph mGraph;
        /// <summary>
        /// Starts empty, so a new view has no filters; the setter replaces the whole list.
        /// </summary>
        private List<Table.Row.IFilter> mFilters = new List<Table.Row.IFilter>();

        public GraphView()
        {
        }
        
        public Graph Graph
        {
            get { return mGraph; }
            set { mGraph = value; }
        }
        public List<Table.Row.IFilter> Filters
        {
	        get { return mFilters; }
	        set { mFilters = value; }
        }
    }
}
