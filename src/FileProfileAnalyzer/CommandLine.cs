using System.Collections.Generic;

namespace FileProfileAnalyzer
{
    // Reads the program's options from a whole command line, the program's path first
    public static class CommandLine
    {
        #region - Public Methods -

        // -h: the usage is asked for
        public static bool GetHelp(string commandLine)
        {
            return GetArguments(commandLine).Contains("-h");
        }

        // -f<file> or a bare <file>: the profile to open
        public static bool GetFileName(string commandLine, out string fileName)
        {
            foreach (string argument in GetArguments(commandLine))
            {
                if (argument.StartsWith("-f"))
                {
                    fileName = argument.Substring(2);
                    return true;
                }

                if (!argument.StartsWith("-"))
                {
                    fileName = argument;
                    return true;
                }
            }

            fileName = string.Empty;
            return false;
        }

        // -t<start>-<end>: the time range to look at, in microseconds; either side may be left out
        public static bool GetTimeRange(string commandLine, out int start, out int end)
        {
            start = 0;
            end = int.MaxValue;

            string value;

            if (!GetValue(commandLine, "-t", out value))
            {
                return false;
            }

            int dash = value.IndexOf('-');
            string startText = (dash == -1) ? value : value.Substring(0, dash);
            string endText = (dash == -1) ? string.Empty : value.Substring(dash + 1);

            if (startText != string.Empty)
            {
                start = (int)Table.Row.Int64FromString(startText);
            }

            if (endText != string.Empty)
            {
                end = (int)Table.Row.Int64FromString(endText);
            }

            return true;
        }

        // -l<time>: the length of the last stretch of the profile to look at, in microseconds
        public static bool GetLastTime(string commandLine, out int lastTime)
        {
            lastTime = 0;

            string value;

            if (!GetValue(commandLine, "-l", out value))
            {
                return false;
            }

            lastTime = (int)Table.Row.Int64FromString(value);

            return true;
        }

        #endregion

        //--------------------
        #region - Private Methods -

        // The value that follows the first argument starting with the option
        private static bool GetValue(string commandLine, string option, out string value)
        {
            foreach (string argument in GetArguments(commandLine))
            {
                if (argument.StartsWith(option))
                {
                    value = argument.Substring(option.Length);
                    return true;
                }
            }

            value = string.Empty;
            return false;
        }

        // The arguments separated by blanks, without the program's path; a part in double quotes may hold blanks
        private static List<string> GetArguments(string commandLine)
        {
            List<string> result = new List<string>();
            string argument = null;
            bool quoted = false;

            foreach (char c in commandLine)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    argument += string.Empty;   // "" is an argument too
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (argument != null)
                    {
                        result.Add(argument);
                        argument = null;
                    }
                }
                else
                {
                    argument += c;
                }
            }

            if (argument != null)
            {
                result.Add(argument);
            }

            if (result.Count != 0)
            {
                result.RemoveAt(0);
            }

            return result;
        }

        #endregion
    }
}
