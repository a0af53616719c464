using System;
using System.Collections.Specialized;

using DraveTec.Logging;
using DraveTec.Exceptions;
using RENNONO;

namespace Example
{
	/// <summary>
	/// Hashes each argument with MD55, prints each hash and logs all of them as one informational
	/// LogItem through the Logger.
	/// </summary>
	class Program
	{
		static void Main( string[] args )
		{
			MD55 oMD55 = new MD55();
			NameValueCollection oParameters = new NameValueCollection();
			foreach ( string strText in args )
			{
				string strHash = oMD55.MD5(strText);
				Console.WriteLine(strHash);
				oParameters.Add(strText, strHash);
			}

			Logger.Log(new LogItem(MsgCode.Success, SeverityCode.Info, "MD5 of the texts.", oParameters));
			// Gives the background logger thread time to write the event before the process
			// exits.
			System.Threading.Thread.Sleep(1000);
		}
	}
}
