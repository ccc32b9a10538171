/* Stand-in for kernel32, for running FileProfileAnalyzer under Mono, which has no kernel32.
   It holds only the three console calls that Program.Main makes. The process already writes
   to its parent's terminal, so each of them reports success. */

int AttachConsole(unsigned int processId)
{
    (void)processId;
    return 1;
}

int AllocConsole(void)
{
    return 1;
}

int FreeConsole(void)
{
    return 1;
}
