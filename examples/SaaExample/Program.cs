using System;
using EVTARIX.SAA;

namespace SaaExample
{
    /// <summary>
    /// Finds the adapters through the TIBusAdapters facade, writes a word to a target, reads it
    /// back, and shows the status of a read from a reserved address.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            TIBusAdapters adapters = new TIBusAdapters();
            try
            {
                int found = adapters.Discover();
                Console.WriteLine("adapters found: " + found);
                for (int number = 1; number <= adapters.Num_Adapters; number++)
                    Console.WriteLine("adapter #" + number + ": firmware " + adapters.Version(number));

                if (found == 0) return;

                IAdapterResult write = adapters.Write_Word(1, 0x50, 0x21, 0x12, 0x34);
                Console.WriteLine("write word 0x1234 to 0x50 command 0x21: " + write.SAA_Status_String);
                IReadWordResult read = adapters.Read_Word(1, 0x50, 0x21);
                Console.WriteLine("read word from 0x50 command 0x21: " + read.SAA_Status_String + " " + read.ToString());

                IReadByteResult reserved = adapters.Read_Byte(1, 0x00, 0x21);
                Console.WriteLine("read byte from reserved address 0x00: " + reserved.SAA_Status_String);
            }
            finally
            {
                adapters.Dispose();
            }
        }
    }
}
