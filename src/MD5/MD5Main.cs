/*
 * Computes the MD5 hash of one file, prints it as hex and saves it as raw bytes or, with -h, as a
 * hex text line. Any failure is written to the console and queued to the event-log logger.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using DraveTec.Logging;
using DraveTec.Exceptions;

namespace MD5
{
	class MD5Main
	{
		[STAThread]
		static void Main( string[] args )
		{
			try
			{
				if ( args.Length < 1 )
				{
					Console.WriteLine("");
					Console.WriteLine("Usage: MD5 [-h] inputfile [outputfile]");
					Console.WriteLine("");
					Console.WriteLine("Notes:");
					Console.WriteLine("");
					Console.WriteLine("-h is optional.  If it is present then the output");
					Console.WriteLine("file will contain a hexadecimal string representation");
					Console.WriteLine("of the MD5 hash.  If it is omitted then the output");
					Console.WriteLine("file will contain raw binary data.");
					Console.WriteLine("");
					Console.WriteLine("outputfile is optional.  If it is omitted then");
					Console.WriteLine("the input file name will be used with its extension");
					Console.WriteLine("replaced with \".sig\".");
				}
				else
				{
					bool bOutputTextRep = false;
					int nCurArg = 0;
					// Any first argument starting with "-" is taken as a flag and shifts the file
					// names by one; only exactly "-h" selects hex text.
					if ( args[0].StartsWith("-") )
					{
						nCurArg = 1;
						bOutputTextRep = args[0] == "-h";
					}

					string strInFile = args[nCurArg];
					// Without an output name the input's extension is swapped, e.g. "data.bin"
					// becomes "data.sig".
					string strOutFile = args.Length == 1 + nCurArg
						? Path.ChangeExtension(args[nCurArg], ".sig")
						: args[1 + nCurArg];

					using ( FileStream fsInput = File.OpenRead(strInFile) )
					{
						// File.OpenWrite does not truncate, so deleting first keeps bytes of an
						// older, longer file from trailing the new hash.
						if ( File.Exists(strOutFile) )
							File.Delete(strOutFile);

						using ( FileStream fsOutput = File.OpenWrite(strOutFile) )
						{

							MD5CryptoServiceProvider oMD5 = new MD5CryptoServiceProvider();
							byte[] Hash = oMD5.ComputeHash(fsInput);

							Console.WriteLine(ByteArrayToString(Hash));

							if ( bOutputTextRep )
							{
								using ( StreamWriter sw = new StreamWriter(fsOutput) )
								{
									sw.WriteLine(ByteArrayToString(Hash));
									sw.Close();
								}
							}
							else
								fsOutput.Write(Hash, 0, Hash.Length);

							fsOutput.Close();
						}

						fsInput.Close();
					}

				}
			}
			catch ( Exception Ex )
			{
				Console.WriteLine("A problem occurred while trying to create a MD5 file.  Please consult the event log for more information.");
				Logger.Log(MsgCode.FileOperationFailed, SeverityCode.Error, "A problem occurred while trying to create a MD5 file.", Ex);
				// Logger.Log only queues the entry for a background thread that ends with the
				// process, so this pause gives it time to write.
				System.Threading.Thread.Sleep(1000);
			}
		}

		private static string ByteArrayToString(byte[] abyInput)
		{
			// Each byte becomes two uppercase hex digits, e.g. 10 becomes "0A".
			StringBuilder sb = new StringBuilder(abyInput.Length);
			for ( int i = 0; i < abyInput.Length; i++ )
			{
				sb.Append(abyInput[i].ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
