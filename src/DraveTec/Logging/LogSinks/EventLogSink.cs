using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using DraveTec.Exceptions;

namespace DraveTec.Logging.LogSinks
{
	/// <summary>
	/// Course log sink that writes to MSEventlog
	/// </summary>
	public class EventLogSink : ILogSink
	{
		private string m_strLogName = "Application";
		private string m_strAppName = "DraveTec";

		/// <summary>
		/// Constructor with default arguments - Application log and DraveTec application name
		/// </summary>
		public EventLogSink()
		{
			CreateEventLog();
		}

		/// <summary>
		/// Constructor with customized arguments
		/// </summary>
		/// <param name="strLogName">Log name, either of Application, Security or a custom one</param>
		/// <param name="strAppName">Application name reported in the eventlog</param>
		public EventLogSink(string strLogName, string strAppName)
		{
			m_strLogName = strLogName;
			m_strAppName = strAppName;
			CreateEventLog();
		}

		// public interface
		/// <summary>
		/// Gets the LogName of this class
		/// </summary>
		public string LogName
		{
			get
			{
				return this.m_strLogName;
			}
		}

		/// <summary>
		/// Gets the AppName of this class
		/// </summary>
		public string AppName
		{
			get
			{
				return this.m_strAppName;
			}
		}

		/// <summary>
		/// ILogSink implementation
		/// </summary>
		/// <param name="exItem"></param>
		public void Log(DraveTecException exItem)
		{
			WriteToLog(exItem);
		}

		// implementation
		private void CreateEventLog()
		{
			// register with event log service, if not already
			VerifyValidEventSource();

			// create event log, we won't worry about exceptions
			m_oEventLog = new EventLog(m_strLogName, ".", m_strAppName);
		}

		/// <summary>
		/// Creating or deleting an event source needs administrative rights on Windows, so without
		/// them the sink constructor throws.
		/// </summary>
		private void VerifyValidEventSource()
		{
			// something that occurs very rarely
			if ( EventLog.SourceExists(m_strAppName) == false )
			{
				// assume log in the Application category
				EventLog.CreateEventSource(m_strAppName, m_strLogName);
			}
			else
			{
				// if the app name has been already registered but under a different log name, we need to re-register here
				string strLogName = EventLog.LogNameFromSourceName(m_strAppName, ".");
				if ( strLogName != m_strLogName )
				{
					// The source is removed and registered again under the requested log, because
					// a source can belong to only one log at a time.
					EventLog.DeleteEventSource(m_strAppName, ".");
					EventLog.CreateEventSource(m_strAppName, m_strLogName);
				}
			}
		}

		private void WriteToLog(DraveTecException exItem)
		{
			// collect properties that will be recorded in the log
			int nErrCode;
			// A nonzero reason code takes precedence over the HRESULT as the binary error code on
			// the entry.
			if ( exItem.ReasonCode != MsgCode.Success )
				nErrCode = (int) exItem.ReasonCode;
			else
				nErrCode = exItem.hResult;

			// make 32-bit little endian from nErrCode
			byte[] rawData = new byte[4] {
														 (byte) (nErrCode & 0x000000FF),
														 (byte) ((nErrCode >> 8) & 0x000000FF),
														 (byte) ((nErrCode >> 16) & 0x000000FF),
														 (byte) ((nErrCode >> 24) & 0x000000FF)
												 };

			// determine event type upon message severity code
			EventLogEntryType nEventType;
			// Success and Info both become Information entries.
			if ( exItem.Severity == SeverityCode.Warning )
				nEventType = EventLogEntryType.Warning;
			else if ( exItem.Severity == SeverityCode.Error )
				nEventType = EventLogEntryType.Error;
			else
				nEventType = EventLogEntryType.Information;

			// create description
			StringBuilder sbDescription = new StringBuilder();

			// log top level message
			sbDescription.Append("Message:\n  ");
			sbDescription.Append(exItem.Message);

			// log user data
			NameValueCollection oParams = exItem.Parameters;
			if ( oParams.Count > 0 )
			{
				sbDescription.Append("\n\nParameters:\n");
				// Each key is looked up with Get, which joins values with commas when a key
				// appears more than once.
				foreach ( string strKey in oParams )
				{
					string strVal = oParams.Get(strKey);
					sbDescription.Append("  ");
					sbDescription.Append(strKey);
					sbDescription.Append(" = ");
					sbDescription.Append(strVal);
					sbDescription.Append("\n");
				}
			}
			else
				sbDescription.Append("\n");

			// log stack trace
			sbDescription.Append("\nStack Trace:\n");
			sbDescription.Append(exItem.StackTrace);
			sbDescription.Append("\n");

			// get user data from inner exception and log them as well, by appending contenst of sbParams to existing ones
			if ( exItem.InnerException != null )
				GetInnerExceptionData(ref sbDescription, exItem.InnerException);

			// write the specific message to event log
			m_oEventLog.WriteEntry(sbDescription.ToString(), nEventType, (int) exItem.MessageCode, 0, rawData);
		}
		/// <summary>
		/// Recurses through the whole chain of inner exceptions, nesting their type, codes, message
		/// and parameters in the same description.
		/// </summary>
		private void GetInnerExceptionData(ref StringBuilder sbDescription, Exception exInner)
		{
			// indicate exception type
			sbDescription.Append("\nInnerException:\n  ");
			sbDescription.Append(exInner.GetType().ToString());
			sbDescription.Append("\n");

			DraveTecException exInnerRTG = exInner as DraveTecException;
			ExternalException exInnerExt = exInner as ExternalException;
			// ExternalException is checked first, but the two types share no inheritance, so at
			// most one branch applies.
			if ( exInnerExt != null )
			{
				sbDescription.Append("\n  hResult = 0x");
				sbDescription.Append(exInnerExt.ErrorCode.ToString("X"));
				sbDescription.Append("\n");
			}
			else if ( exInnerRTG != null )
			{
				sbDescription.Append("\n  Message code = ");
				sbDescription.Append(exInnerRTG.MessageCode.ToString());
				sbDescription.Append("\n  hResult = 0x");
				sbDescription.Append(exInnerRTG.hResult.ToString("X"));
				sbDescription.Append("\n");

				if ( exInnerRTG.ReasonCode != MsgCode.Success )
				{
					sbDescription.Append("  Reason code = ");
					sbDescription.Append(exInnerRTG.ReasonCode.ToString());
					sbDescription.Append("\n");
				}
			}

			// log inner exception message
			sbDescription.Append("\n  Message:\n    ");
			sbDescription.Append(exInner.Message);


			// if appropriate, log inner exception parameters
			if ( exInnerRTG != null )
			{
				NameValueCollection oParams = exInnerRTG.Parameters;
				if ( oParams.Count > 0 )
				{
					sbDescription.Append("\n\n  Parameters:\n");
					foreach ( string strKey in oParams )
					{
						string strVal = oParams.Get(strKey);
						sbDescription.Append("    ");
						sbDescription.Append(strKey);
						sbDescription.Append(" = ");
						sbDescription.Append(strVal);
						sbDescription.Append("\n");
					}
				}
			}

			// get deeper context
			if ( exInner.InnerException != null )
				GetInnerExceptionData(ref sbDescription, exInner.InnerException);
		}

		private EventLog m_oEventLog = null;
	}
}
