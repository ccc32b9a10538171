using System;

namespace TestRunner
{
    // Runs the program's test suite on the console; exits 1 when a check failed
    static class Program
    {
        static int Main()
        {
            FileProfileAnalyzer.TestBed.Run();

            int succeeded = TestSuite.TestSuite.Instance.Succeeded;
            int failed = TestSuite.TestSuite.Instance.Failed;

            Console.WriteLine(succeeded + " passed, " + failed + " failed");

            return failed == 0 ? 0 : 1;
        }
    }
}
