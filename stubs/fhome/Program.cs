// Stand-in for the game that Launch starts (fhome\WindowsNoEditor\fhome.exe), which is not rebuilt:
// it only says that it started, and in which folder, then waits for Enter.
using System;

namespace fhome
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("fhome started in " + Environment.CurrentDirectory);
            Console.ReadLine();
        }
    }
}
