/*
 * Checks that log items and exceptions written through Logger and EventLogSink arrive as event log
 * entries with the expected type, instance id, data bytes and message layout. Each test instance
 * makes a fresh marker and puts it into the logged text or parameters. It then asks Run for
 * entries of a named log that carry that marker, so a test reads back only its own writes. The
 * constructor calls Run.UseLocalEventLog before any test body logs.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DraveTec.Exceptions;
using DraveTec.Logging;
using DraveTec.Logging.LogSinks;
using Xunit;

namespace Tests
{
	public class LoggingTests
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without dashes, so the marker can be matched as plain
		/// text inside entry messages.
		/// </summary>
		readonly string m_strMarker = Guid.NewGuid().ToString("N");

		public LoggingTests()
		{
			Run.UseLocalEventLog();
		}

		[Fact]
		public void LogItemWithParametersBecomesInformationEntry()
		{
			NameValueCollection oParameters = new NameValueCollection();
			oParameters.Add("abc", "900150983cd24fb0d6963f7d28e17f72");
			oParameters.Add("marker", m_strMarker);
			Logger.Log(new LogItem(MsgCode.Success, SeverityCode.Info, "MD5 of the texts.", oParameters));

			EventLogEntry oEntry = Run.Entry("Application", m_strMarker);
			Assert.Equal(EventLogEntryType.Information, oEntry.EntryType);
			Assert.StartsWith("Message:\n  MD5 of the texts.\n\nParameters:\n" +
				"  abc = 900150983cd24fb0d6963f7d28e17f72\n  marker = " + m_strMarker + "\n", oEntry.Message);
		}

		[Fact]
		public void LogItemsFromSeveralThreadsAllBecomeEntries()
		{
			Parallel.For(0, 800, i => Logger.Log(new LogItem(MsgCode.Success, m_strMarker + " " + i)));
			// Each message carries its own index, so 800 distinct messages shows that no
			// concurrent write was lost or merged.
			Assert.Equal(800, Run.Entries("Application", m_strMarker, 800).Select(e => e.Message).Distinct().Count());
		}

		[Fact]
		public void NestedExceptionCarriesCodesIntoEntry()
		{
			COMException exCom = new COMException("COM call failed", unchecked((int) 0x80004005));
			DraveTecException exInner = new DraveTecException(MsgCode.COMOperationFailed, SeverityCode.Error, "Inner failure", exCom);
			NameValueCollection oParameters = new NameValueCollection();
			oParameters.Add("marker", m_strMarker);

			DraveTecException exOuter = new DraveTecException(MsgCode.DeviceOperationFailed, SeverityCode.Warning, "Outer failure", exInner, oParameters);
			// The outer exception reports the reason code of the inner exception and the hResult
			// of the COM exception, not its own code.
			Assert.Equal(MsgCode.COMOperationFailed, exOuter.ReasonCode);
			Assert.Equal(unchecked((int) 0x80004005), exOuter.hResult);

			Logger.Log(MsgCode.DeviceOperationFailed, SeverityCode.Warning, "Outer failure", exInner, oParameters);
			EventLogEntry oEntry = Run.Entry("Application", m_strMarker);
			Assert.Equal(EventLogEntryType.Warning, oEntry.EntryType);
			Assert.Equal((long) MsgCode.DeviceOperationFailed, oEntry.InstanceId);
			// The data holds the reason code as four bytes, lowest byte first.
			Assert.Equal(new byte[] { (byte) MsgCode.COMOperationFailed, 0, 0, 0 }, oEntry.Data);

			string strText = oEntry.Message;
			int nParameters = strText.IndexOf("marker = " + m_strMarker);
			int nInner = strText.IndexOf("  Message code = COMOperationFailed\n  hResult = 0x80004005\n");
			int nCom = strText.IndexOf("System.Runtime.InteropServices.COMException\n\n  hResult = 0x80004005\n");
			// Message order: parameters, then the inner exception's codes, then the COM exception;
			// the full text is shown if the order fails.
			Assert.True(0 <= nParameters && nParameters < nInner && nInner < nCom, strText);
		}

		[Fact]
		public void EventLogSinkWritesToItsOwnLogAndMovesSource()
		{
			new EventLogSink("SinkLog", "SinkSource").Log(new LogItem(MsgCode.Success, m_strMarker));
			Assert.Equal("SinkSource", Run.Entry("SinkLog", m_strMarker).Source);

			EventLog.CreateEventSource("MovedSource", "OtherLog");
			// Only the constructor runs here, with no logging, yet it must reassign the source
			// from OtherLog to SinkLog.
			new EventLogSink("SinkLog", "MovedSource");
			Assert.Equal("SinkLog", EventLog.LogNameFromSourceName("MovedSource", "."));
		}
	}
}
