/*
 * Collects test delegates and runs them in the order they were added, counting successes and
 * failures and attaching error text to the running test. Instance is a shared suite. Run creates
 * an entry for each delegate before calling it, so Detail_AddError, which writes to the latest
 * entry, records errors against the test running at that moment. The summary goes to the console
 * and to a TestSuiteForm.
 */
using System;
using System.Collections.Generic;

namespace TestSuite
{
    public class TestSuite
    {
        private int mTotalSucceeded;
        private int mTotalFailed;
        private List<TestEntry> mTestEntries = new List<TestEntry>();
        private List<TestDelegate> mTestDelegates = new List<TestDelegate>();

        public static TestSuite Instance = new TestSuite();

        public void Add(TestDelegate testDelegate)
        {
            mTestDelegates.Add(testDelegate);
        }

        // Runs all tests and shows the results
        public void Run()
        {
            // Counters and entries are reset, so each Run reports only its own results.
            mTotalSucceeded = 0;
            mTotalFailed = 0;
            mTestEntries.Clear();

            foreach (TestDelegate testDelegate in mTestDelegates)
            {
                TestEntry entry = new TestEntry();
                entry.Delegate = testDelegate;
                mTestEntries.Add(entry);

                try
                {
                    // An exception counts as one failure and its text is added as an error on this
                    // entry; the next delegate still runs.
                    testDelegate();
                }
                catch (Exception exception)
                {
                    Detail_AddFailed();
                    Detail_AddError(exception.ToString());
                }
            }

            string text = string.Empty;
            // The total is succeeded plus failed, so it counts reported outcomes, not delegates; a
            // test that reports nothing adds nothing.
            text += "Tests\t\t" + (mTotalSucceeded + mTotalFailed) + Environment.NewLine;
            text += "Succeeded\t" + mTotalSucceeded + Environment.NewLine;
            text += "Failed\t\t" + mTotalFailed + Environment.NewLine;
            text += Environment.NewLine;

            foreach (TestEntry entry in mTestEntries)
            {
                text += entry.ToString();
            }

            Console.Write(text);

            TestSuiteForm form = new TestSuiteForm();
            form.SetText(text);
            form.Show();
        }

        public int Succeeded
        {
            get { return mTotalSucceeded; }
        }

        public int Failed
        {
            get { return mTotalFailed; }
        }

        internal void Detail_AddSuccess()
        {
            mTotalSucceeded++;
        }

        internal void Detail_AddFailed()
        {
            mTotalFailed++;
        }

        internal void Detail_AddError(string error)
        {
            // Adds to the most recent entry, so at least one entry must exist, and entries exist
            // only after Run has started.
            mTestEntries[mTestEntries.Count - 1].Errors.Add(error);
        }

        private class TestEntry
        {
            public TestDelegate Delegate;
            public List<string> Errors = new List<string>();

            public override string ToString()
            {
                // A test without errors prints nothing. Otherwise the reflected type and method
                // are printed, then each error indented by a tab, then two blank lines.
                if (Errors.Count != 0)
                {
                    string text = "(" + Delegate.Method.ReflectedType.ToString() + ") - " + Delegate.Method.ToString() + Environment.NewLine;

                    foreach (string error in Errors)
                    {
                        text = text + "\t" + error + Environment.NewLine;
                    }

                    return text + Environment.NewLine + Environment.NewLine;
                }

                return string.Empty;
            }
        }
    }
}
