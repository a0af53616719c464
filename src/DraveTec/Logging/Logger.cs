using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;

using DraveTec.Exceptions;
using DraveTec.Logging.LogSinks;

namespace DraveTec.Logging
{
	/// <summary>
	/// Base implementation of the logging framework, uses custom log sinks and message filters to write log info.
	/// </summary>
	public class Logger
	{
		// 	This class uses singleton design to provide a single global point of entry for logging
		private Logger() {}
		
		/// <summary>
		/// Logs message information on existing DraveTecException instance
		/// </summary>
		/// <param name="exError"></parm>
		public static void Log(DraveTecException exError)
		{
			LoggerWorker oWorker = LoggerWorker.Instance;
			oWorker.Log(exError);
		}

		/// <summary>
		/// Logs message information given in the parameters
		/// </summary>
		/// <param name="nMsgCode">Result code</param>
		/// <param name="nSevCode">Severity of the message</param>
		/// <param name="strMessage">Formatted exception message</param>
		/// <param name="exError">Exception object</param>
		public static void Log(MsgCode nMsgCode, SeverityCode nSevCode, string strMessage, Exception exError)
		{
			Log( new DraveTecException(nMsgCode, nSevCode, strMessage, exError));
		}

		/// <summary>
		/// Logs message information given in the parameters
		/// </summary>
		/// <param name="nMsgCode">Result code</param>
		/// <param name="nSevCode">Severity of the message</param>
		/// <param name="strMessage">Formatted exception message</param>
		/// <param name="exError">Exception object</param>
		/// <param name="oParameters">Name/value pair of application specified contextual data</param>
		public static void Log(MsgCode nMsgCode, SeverityCode nSevCode, string strMessage, Exception exError, NameValueCollection oParameters)
		{
			Log(new DraveTecException(nMsgCode, nSevCode, strMessage, exError, oParameters));
		}

		private sealed class LoggerWorker
		{
			// 	This class uses singleton design to provide a single global point of entry for configuration access
			private LoggerWorker()
			{
				// initialize log sinks - start with default log sink: EventLogSink
				m_oLogSinks = new ArrayList();
				// Only this event log sink is ever added, so every entry goes to the Application
				// log under the source DraveTec.
				ILogSink oLogSink = new EventLogSink("Application", "DraveTec");
				m_oLogSinks.Add(oLogSink);

				// initially no log items, auto reset threading primitive
				m_qLogItems = Queue.Synchronized(new Queue());
				m_eventNewItem = new AutoResetEvent(false);

				// start the background thread, with lowest CPU priority
				m_oThread = new Thread(new ThreadStart(this.LoggerThread));
				// As a background thread it does not keep the process alive, so queued items can
				// be lost on exit; this is why Main sleeps after logging.
				m_oThread.IsBackground = true;
				m_oThread.Priority = ThreadPriority.Lowest;
				m_oThread.Start();
			}

			public static LoggerWorker Instance
			{
				get { return m_oInstance; }
			}

			/// <summary>
			/// Enqueue and Dequeue run on different threads over a synchronized Queue, which locks each call.
			/// </summary>
			public void Log(DraveTecException ex)
			{
				// queue new log entry
				m_qLogItems.Enqueue(ex);

				// send a signal, so the LoggerThread can process the recently queued log item
				m_eventNewItem.Set();
			}

			/// <summary>
			/// AutoResetEvent collapses several Set calls into one wake-up, so the inner loop
			/// drains everything queued before waiting again.
			/// </summary>
			private void LoggerThread()
			{
				// run until the end of process
				while ( m_eventNewItem.WaitOne() )
				{
					// process log items, one by one, until queue is empty
					DraveTecException oLogItem;
					while ( m_qLogItems.Count > 0 )
					{
						// process while any log item currently exist in the log item queue
						if ( ( oLogItem = (DraveTecException) m_qLogItems.Dequeue() ) != null )
						{
							foreach ( ILogSink oLogSink in m_oLogSinks )
								oLogSink.Log(oLogItem);
						}
					}
				}
			}

			private ArrayList m_oLogSinks;
			private Queue m_qLogItems;
			private AutoResetEvent m_eventNewItem;
			private Thread m_oThread;
			/// <summary>
			/// Static initialization builds the sink and starts the thread on first use of Logger,
			/// so a failure there surfaces as a TypeInitializationException.
			/// </summary>
			private readonly static LoggerWorker m_oInstance = new LoggerWorker();
		}
	}

	#region Supportive types
	/// <summary>
	/// Used as a means of extensible log filtering mechanism
	/// </summary>
	public interface ILogFilter
	{
		/// <summary>
		/// Decision making method to filter DraveTecException handler invocation
		/// </summary>
		/// <param name="exItem">DraveTecException instance currently being processed by Logger</param>
		/// <returns>Returns true/false indicating whether the DraveTecException instance should be excluded from logging(true) or not(false)</returns>
		bool IsExcluded(DraveTecException exItem);
	}

	/// <summary>
	/// Used as a means of extensible log stream mechanism
	/// </summary>
	public interface ILogSink
	{
		/// <summary>
		/// Implementes logging specific to an implementation of ILogSink
		/// </summary>
		/// <param name="strLogItem">Desired log text to be recorded</param>
		void Log(DraveTecException exItem);
	}
	#endregion
}
