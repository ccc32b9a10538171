/*
 * Starts the analyzer either as a Windows Forms GUI or, when help is requested, by printing usage
 * text to a console. It first tries to attach to the parent process's console so that output
 * appears in the launching shell, and may otherwise allocate its own console. The console is
 * released again after the form closes or the usage text is printed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;




namespace FileProfileAnalyzer
{
    static class Program
    {


        // should be ((DWORD)(ULONG_PTR)-1)
        const uint ATTACH_PARENT_PROCESS  = 0xFFFFFFFF; 
        const int ERROR_ACCESS_DENIED = 5;

        [DllImport("kernel32", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Stays true when attaching succeeds or fails with any error other than access denied;
            // only then is FreeConsole called at the end.
            bool allocatedInternalConsole = true;

            if( AttachConsole( ATTACH_PARENT_PROCESS) == false)
            {
                int errorcode = Marshal.GetLastWin32Error();

                // AllocConsole is attempted only after an access-denied failure.
                if( errorcode == ERROR_ACCESS_DENIED)
                {
                    allocatedInternalConsole = false;

                    // second step, try to allocate console

                    if( AllocConsole() == false)
                    {
                        // if it failed here, it just means that we have no console interface whatsoever
                        // can't do anything about it!
                        MessageBox.Show("A console could not be allocated, sorry!");
                    }
                }

                
            }


            bool help = CommandLine.GetHelp(Environment.CommandLine);

   


            if (help == false)
            {

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks on the message loop until the main form closes.
                Application.Run(new MainForm());
            

            }
            else
            {
                // Written to whichever console was attached or allocated above.
                Console.WriteLine("Usage: FileProfileAnalyzer.exe [options] [profile]" + Environment.NewLine
                    + "  -h              shows this help" + Environment.NewLine
                    + "  -f<file>        opens the profile <file> (as does a bare <file>)" + Environment.NewLine
                    + "  -t<start>-<end> shows the events from <start> to <end> (microseconds); either may be left out" + Environment.NewLine
                    + "  -l<time>        shows the events of the last <time> microseconds of the profile");
            }


            if( allocatedInternalConsole == true)
            {
                FreeConsole();

            }


        }
    }
}
