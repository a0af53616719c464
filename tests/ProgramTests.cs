/*
 * Runs the MD5 and MDFiver executables against a small data file in a fresh folder for each test
 * instance. It checks their console output, the files they write and, for a missing input, the
 * event log entry. All expected hashes derive from the one Hash constant: uppercase for MD5's
 * printed line, lowercase for MDFiver, and 16 raw bytes from HashBytes for binary output.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
	public class ProgramTests
	{
		// MD5 of "hello world\n"
		const string Hash = "6f5902ac237024bdd0c176cb93063dc4";

		readonly string m_strDir = Run.NewFolder();

		public ProgramTests()
		{
			File.WriteAllText(Path.Combine(m_strDir, "data.bin"), "hello world\n");
		}

		/// <summary>
		/// Parses each pair of hex digits in base 16, so the first pair "6f" becomes byte 0x6F and
		/// 32 digits yield 16 bytes.
		/// </summary>
		static byte[] HashBytes()
		{
			byte[] abyHash = new byte[16];
			for ( int i = 0; i < 16; i++ )
				abyHash[i] = Convert.ToByte(Hash.Substring(2 * i, 2), 16);
			return abyHash;
		}

		[Fact]
		public void MD5WithNoArgumentsPrintsUsage()
		{
			Assert.Contains("Usage: MD5 [-h] inputfile [outputfile]", Run.Program("MD5.exe", m_strDir));
		}

		[Fact]
		public void MD5WritesRawHashToSigFile()
		{
			// Given only an input file, MD5 prints the hash in uppercase and writes the raw bytes
			// beside the input with a .sig extension.
			Assert.Equal(Hash.ToUpper() + "\n", Run.Program("MD5.exe", m_strDir, "data.bin"));
			Assert.Equal(HashBytes(), File.ReadAllBytes(Path.Combine(m_strDir, "data.sig")));
		}

		[Fact]
		public void MD5WithHexFlagWritesHexLineToOutputFile()
		{
			Run.Program("MD5.exe", m_strDir, "-h", "data.bin", "out.txt");
			Assert.Equal(new[] { Hash.ToUpper() }, File.ReadAllLines(Path.Combine(m_strDir, "out.txt")));
		}

		[Fact]
		public void MD5TakesAnyOtherDashArgumentAsFlagForRawOutput()
		{
			// The existing file is longer than 16 bytes, so an exact match proves the output
			// replaces it instead of overwriting only its start.
			File.WriteAllText(Path.Combine(m_strDir, "out.bin"), "an older and longer output file");
			Run.Program("MD5.exe", m_strDir, "-x", "data.bin", "out.bin");
			Assert.Equal(HashBytes(), File.ReadAllBytes(Path.Combine(m_strDir, "out.bin")));
		}

		[Fact]
		public void MD5LogsMissingInputFileToEventLog()
		{
			string strMissing = Path.Combine(m_strDir, "missing.bin");
			Assert.StartsWith("A problem occurred while trying to create a MD5 file.", Run.Program("MD5.exe", m_strDir, strMissing));

			// The absolute missing path appears in the entry's text, so it serves as the marker
			// for finding that entry.
			System.Diagnostics.EventLogEntry oEntry = Run.Entry("Application", strMissing);
			Assert.Equal(System.Diagnostics.EventLogEntryType.Error, oEntry.EntryType);
			Assert.Equal("DraveTec", oEntry.Source);
			Assert.Equal(24, oEntry.InstanceId);
			Assert.Contains("A problem occurred while trying to create a MD5 file.", oEntry.Message);
			Assert.Contains("Stack Trace:\n  at ", oEntry.Message);
			Assert.Contains("InnerException:\n  System.IO.FileNotFoundException", oEntry.Message);
		}

		[Fact]
		public void MDFiverPrintsLowercaseHashOrUsage()
		{
			Assert.Equal(Hash + "\n", Run.Program("MDFiver.exe", m_strDir, "data.bin"));
			Assert.StartsWith("Usage: md5 [checkhash] file", Run.Program("MDFiver.exe", m_strDir, "--help"));
			// Three arguments exceed "[checkhash] file", so usage is printed just as for --help.
			Assert.StartsWith("Usage: md5 [checkhash] file", Run.Program("MDFiver.exe", m_strDir, "a", "b", "c"));
		}

		[Fact]
		public void MDFiverComparesCheckhashIgnoringCase()
		{
			Assert.Equal(Hash + "\nHashes match.\n", Run.Program("MDFiver.exe", m_strDir, Hash.ToUpper(), "data.bin"));
			// The computed hash is printed before the verdict in both cases.
			Assert.Equal(Hash + "\nHashes do not match.\n", Run.Program("MDFiver.exe", m_strDir, "0123", "data.bin"));
		}

		[Fact]
		public void MDFiverReportsMissingFile()
		{
			Assert.Equal("Could not find \"missing.bin\".\n", Run.Program("MDFiver.exe", m_strDir, "missing.bin"));
		}

		[Fact]
		public void MD55HashesTextToLowercaseHex()
		{
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new RENNONO.MD55().MD5("abc"));
		}
	}
}
