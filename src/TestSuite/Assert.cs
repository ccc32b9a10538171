/*
 * Static checks that report each condition to the shared TestSuite instance. A true condition adds
 * a success, and a false one adds a failure plus an error message prefixed with the caller's file
 * and line.
 */
using System.Diagnostics;

namespace TestSuite
{
    public class Assert
    {
        // Records the outcome of a condition, with the caller's file and line on failure
        private static void Detail_Condition(bool trueOrFalse, string error)
        {
            if (trueOrFalse)
            {
                TestSuite.Instance.Detail_AddSuccess();
                return;
            }

            // Frame 2 skips this method and the public Condition wrapper to reach the test's call
            // site.
            StackFrame frame = new StackFrame(2, true);

            TestSuite.Instance.Detail_AddFailed();

            string message = frame.GetFileName() + " (" + frame.GetFileLineNumber() + ",0): " + error;

            TestSuite.Instance.Detail_AddError(message);
        }

        public static void Condition(bool trueOrFalse)
        {
            Detail_Condition(trueOrFalse, string.Empty);
        }

        public static void Condition(bool trueOrFalse, string error)
        {
            Detail_Condition(trueOrFalse, error);
        }
    }
}
