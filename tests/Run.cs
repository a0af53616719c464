using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The programs and the Logger singleton all write into one local event log folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Starts the programs under Mono and reads Mono's local event log in a fresh folder.
	/// </summary>
	static class Run
	{
		static readonly string EventLogType = "local:" + NewFolder();

		/// <summary>Must run before this process first uses the Logger or EventLog.</summary>
		public static void UseLocalEventLog()
		{
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", EventLogType);
		}

		public static string NewFolder()
		{
			string strDir = Path.Combine(Path.GetTempPath(), "md5tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(strDir);
			return strDir;
		}

		/// <summary>Runs a program of the build in strDir and returns what it printed.</summary>
		public static string Program(string strExe, string strDir, params string[] args)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strExe) + "\" " +
				string.Join(" ", args.Select(a => "\"" + a + "\"")));
			oInfo.WorkingDirectory = strDir;
			oInfo.UseShellExecute = false;
			oInfo.RedirectStandardOutput = true;
			oInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = EventLogType;
			using ( Process oProcess = Process.Start(oInfo) )
			{
				string strOut = oProcess.StandardOutput.ReadToEnd();
				oProcess.WaitForExit();
				return strOut;
			}
		}

		/// <summary>Waits for the one entry of the log whose text holds strMarker.</summary>
		public static EventLogEntry Entry(string strLogName, string strMarker)
		{
			return Assert.Single(Entries(strLogName, strMarker, 1));
		}

		/// <summary>Waits for at least nCount entries of the log whose text holds strMarker.</summary>
		public static EventLogEntry[] Entries(string strLogName, string strMarker, int nCount)
		{
			UseLocalEventLog();
			for ( int i = 0; i < 100; i++ )
			{
				try
				{
					using ( EventLog oLog = new EventLog(strLogName) )
					{
						EventLogEntry[] aoFound = oLog.Entries.Cast<EventLogEntry>().Where(e => e.Message.Contains(strMarker)).ToArray();
						if ( aoFound.Length >= nCount )
							return aoFound;
					}
				}
				catch ( NullReferenceException )
				{
					// Mono's local log fails on an entry file that the logger thread is still writing.
				}
				Thread.Sleep(100);
			}
			throw new Xunit.Sdk.XunitException("fewer than " + nCount + " entries in " + strLogName + " hold " + strMarker);
		}
	}
}
