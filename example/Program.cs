/*
 * Hides the file named by args[0] into a .inca copy, keyed by the UTF-8 bytes of args[1] and a
 * random 16-byte IV, then shows it back into .out.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.bratanix
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string file = args[0];
            byte[] key = Encoding.UTF8.GetBytes(args[1]);
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            // The IV is saved before IncaShow runs because IncaShow reads it back from this file
            // path.
            File.WriteAllBytes(file + ".iv", iv);

            IncaParser parser = new IncaParser();
            Console.WriteLine("IncaHide: " + parser.IncaHide(file, file + ".inca", key, iv));
            Console.WriteLine("IncaShow: " + parser.IncaShow(file + ".inca", file + ".out", key, file + ".iv"));
        }
    }
}
