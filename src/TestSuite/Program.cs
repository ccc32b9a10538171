/*
 * Declares a delegate type for methods taking no arguments and returning nothing.
 */
namespace TestSuite
{
    public delegate void TestDelegate();
 }
