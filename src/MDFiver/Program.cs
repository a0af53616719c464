/*
 * Prints a file's MD5 digest as lowercase hex and, when an expected hash is also given, says
 * whether the two match. Main checks the arguments, calls GetMD5 and turns file errors into short
 * messages, while printhelp handles wrong argument counts and help flags.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace MDFiver {
    class Program {
        static void Main(string[] args) {
            // checking number of arguments
            if (args.Length != 1 && args.Length != 2) {
                printhelp();
                return;
            }
            // checking for help
            if (args[0] == "-help" || args[0] == "--help") {
                printhelp();
                return;
            }
            // fix arguments

            string fileHash = null;
            string filePath;

            // With one argument it is the file, and with two the expected hash comes first, as in
            // "md5 abc123 data.bin".
            if (args.Length == 1) {
                filePath = args[0];
            } else {
                fileHash = args[0];
                filePath = args[1];
            }

            try {
                string fileMD5 = GetMD5(filePath);
                Console.WriteLine(fileMD5);

                if (!string.IsNullOrEmpty(fileHash)) {
                    // Case is ignored, so an uppercase expected hash still matches the lowercase
                    // output.
                    if (string.Equals(fileMD5, fileHash, StringComparison.OrdinalIgnoreCase))
                        Console.WriteLine("Hashes match.");
                    else
                        Console.WriteLine("Hashes do not match.");
                }
            } catch(FileNotFoundException) {
                // This handler must come before the IOException one because FileNotFoundException
                // derives from IOException.
                Console.WriteLine(string.Format("Could not find \"{0}\".", filePath));
            } catch(IOException) {
                Console.WriteLine(string.Format("Could not load \"{0}\".", filePath));
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }

        static string GetMD5(string file) {
            StringBuilder output = new StringBuilder();

            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(fs);
            fs.Close();

            foreach (byte b in result)
            {
                // "x2" writes each byte as two lowercase hex digits, so 0x0A becomes "0a" and the
                // 16-byte digest becomes 32 characters.
                output.Append(b.ToString("x2"));
            }

            return output.ToString();
        }

        static void printhelp() {
            Console.WriteLine("Usage: md5 [checkhash] file");
            Console.WriteLine("Calculate the MD5 hash of a file.");
            Console.WriteLine("If 'checkhash' is set, check whether the hashes match.");
        }
    }
}
