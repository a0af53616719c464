/*
 * Wraps the DraveTecException constructors so informational entries can be built and logged
 * without an inner exception; overloads without a severity pass Success, which the event log sink
 * records as an Information entry.
 */
using System.Collections.Specialized;

using DraveTec.Exceptions;

namespace DraveTec.Logging
{
	/// <summary>
	/// Generic LogItem class used to log informamtive messages
	/// </summary>

	public class LogItem : DraveTecException
	{
		public LogItem(MsgCode nMsgCode, string strMessage) : base(nMsgCode, SeverityCode.Success, strMessage)
		{
		}

		public LogItem(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage) : base(nMsgCode, nSeverityCode, strMessage)
		{
		}

		public LogItem(MsgCode nMsgCode, string strMessage, NameValueCollection oParameters) : base(nMsgCode, SeverityCode.Success, strMessage, oParameters)
		{
		}

		public LogItem(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage, NameValueCollection oParameters) :
			base(nMsgCode, nSeverityCode, strMessage, oParameters)
		{
		}
	}
}
