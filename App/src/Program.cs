/*
 * Entry point that runs MainApplication.Main on a single-threaded apartment thread.
 */
using System;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        MainApplication.Main();
    }
}
