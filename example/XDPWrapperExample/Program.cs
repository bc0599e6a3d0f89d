/*
 * Runs one debug session in a fixed order: initialize the wrapper, print target details, halt the
 * target, write four bytes at 0x1000, read them back, resume it, then uninitialize.
 */
using System;
using Intel.GALDETRO.Wrappers.XDPWrapper;

namespace XDPWrapperExample
{
    /// <summary>
    /// Connects to the target, halts it, writes and reads back memory, and lets it go.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ITP2commands itp = new ITP2commands();
            itp.Initialize();
            Console.WriteLine("Target configuration: " + itp.GetTargetConfigurationName());
            Console.WriteLine("XDP serial number:    " + itp.GetXDPSerialNumber());
            Console.WriteLine("Threads:              " + itp.LThreads.Count);

            itp.HaltALL();
            byte[] written = { 0xDE, 0xAD, 0xBE, 0xEF };
            itp.WriteTargetMemory(0x1000, written, written.Length);
            // Reads the same length from the same address, so the printed bytes can be compared
            // with those written.
            byte[] read = itp.ReadTargetMemory(0x1000, written.Length);
            Console.WriteLine("Memory at 0x1000:     " + BitConverter.ToString(read) + " (" + itp.DataSize + " access)");
            itp.GoAll();

            // Comes last, after GoAll has resumed the target.
            itp.UnInitialize();
        }
    }
}
