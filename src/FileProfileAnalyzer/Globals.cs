/*
 * Shared static strings giving the tool's display name and version.
 */
namespace FileProfileAnalyzer
{
    public static class Globals
    {
        public static string ToolName = "File Profile Analyzer";
        public static string ToolVersion = "v2.0 (beta)";
    }
}
