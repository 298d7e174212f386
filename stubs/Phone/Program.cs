// The start of the phone stand-in: boots it on VELVATEC_PHONE_DIR (or a folder under local app
// data), shows the first screen, then runs one command a line from standard input until quit.
using System;
using System.IO;

namespace VelvaTec.Handset
{
    public static class Program
    {
        public static int Main()
        {
            var folder = Environment.GetEnvironmentVariable("VELVATEC_PHONE_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelvaTec.Phone");
            var phone = new Phone(folder);
            Console.WriteLine(phone.Launch());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                    Console.WriteLine(phone.Run(line));
                }
            }
            return 0;
        }
    }
}
