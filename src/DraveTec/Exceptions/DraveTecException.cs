using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace DraveTec.Exceptions
{
	/// <summary>
	/// Base class of framework exceptions, works together with log sinks and IExceptionHandler implementations to provide uniform,
	/// extensible event logging capabilities.
	/// </summary>
	public class DraveTecException : ApplicationException
	{
		///////////////////////////
		//
		// Constructors
		//

		#region constructors
		public DraveTecException(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage)
			: base(strMessage)
		{
			m_nMsgCode = nMsgCode;
			// Records the message and severity codes; with no inner exception, ReasonCode stays
			// Success and hResult stays 0.
			m_nSeverityCode = nSeverityCode;
			m_oParameters = new NameValueCollection();
			GetContext();
		}

		/// <summary>
		/// The caller's collection is stored as given, not copied, so later changes to it show up
		/// when the sink formats the entry; a null collection makes the sink fail on
		/// Parameters.Count.
		/// </summary>
		public DraveTecException(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage, NameValueCollection oParameters)
			: base(strMessage)
		{
			m_nMsgCode = nMsgCode;
			m_nSeverityCode = nSeverityCode;
			GetContext();
			// Assigned after GetContext, so the context fields are captured the same way in every
			// constructor.
			m_oParameters = oParameters;
		}

		public DraveTecException(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage, Exception exInner)
			: base(strMessage, exInner)
		{
			m_nMsgCode = nMsgCode;
			m_nSeverityCode = nSeverityCode;
			m_oParameters = new NameValueCollection();
			// Must run before GetContext so hResult and ReasonCode are already taken from the
			// inner exception when the context is recorded.
			GetDataFromInnerException(exInner);
			GetContext();
		}

		public DraveTecException(MsgCode nMsgCode, SeverityCode nSeverityCode, string strMessage, Exception exInner, NameValueCollection oParameters)
			: base(strMessage, exInner)
		{
			m_nMsgCode = nMsgCode;
			m_nSeverityCode = nSeverityCode;
			// The parameters are assigned last, so GetDataFromInnerException and GetContext never
			// see them; a null collection here also breaks the sink.
			GetDataFromInnerException(exInner);
			GetContext();
			m_oParameters = oParameters;
		}

		#endregion

		///////////////////////////
		//
		// Public properties
		//

		#region public properties
		// public member access
		/// <summary>
		/// Gets a message identifier.
		/// </summary>
		public MsgCode MessageCode
		{
			get { return m_nMsgCode; }
		}

		/// <summary>
		/// Gets the severity code associated with this exception.
		/// </summary>
		public SeverityCode Severity
		{
			get { return m_nSeverityCode; }
		}

		/// <summary>
		/// Gets a message identifier that could be used as reason code for the currrent message if it dervies from an existing message.
		/// </summary>
		public MsgCode ReasonCode
		{
			get { return m_nReasonCode; }
		}

		/// <summary>
		/// Gets the HRESULT that derives from an external exception.
		/// </summary>
		public int hResult
		{
			get { return m_hResult; }
		}

		/// <summary>
		/// A DraveTecException that is built and logged without being thrown has a null base stack
		/// trace, so the trace captured in GetContext is returned instead.
		/// </summary>
		public override string StackTrace
		{
			get
			{
				if ( base.StackTrace == null )
					return m_strStackTrace;
				return base.StackTrace;
			}
		}

		/// <summary>
		/// Gets the name of the machine on which the exception occured.
		/// </summary>
		public string MachineName
		{
			get { return m_strMachineName; }
		}

		public DateTime CreatedDateTime
		{
			get { return m_dtCreatedDateTime; }
		}

		/// <summary>
		/// Gets the name of the application domain in which the exception occured.
		/// </summary>
		public string AppDomainName
		{
			get { return m_strAppDomainName; }
		}

		/// <summary>
		/// Gets the thread identity of the thread whose execution context caused the exception.
		/// </summary>
		public string ThreadIdentityName
		{
			get { return m_strThreadIdentity; }
		}

		/// <summary>
		/// Gets the identity of the process whose execution context caused the exception.
		/// </summary>
		public string WindowsIdentityName
		{
			get { return m_strWindowsIdentity; }
		}

		/// <summary>
		/// Gets the user-provideded collection of name/value pairs that provide contextual data for the exception.
		/// </summary>
		public NameValueCollection Parameters
		{
			get { return m_oParameters; }
		}

		#endregion

		///////////////////////////
		//
		// implementation
		//

		#region private members
		// private methods
		private void GetDataFromInnerException(Exception exInner)
		{
			// for framework exceptions, we need to get params form inner exception to get the original hResult (incase corresponding serialization is
			// an external exception)
			// if inner exception was external exception, get HRESULT value from it before serialization of derived exception
			ExternalException exInnerExt = exInner as ExternalException;
			// An ExternalException supplies only an HRESULT; ReasonCode stays Success, so the sink
			// logs this HRESULT as the error code.
			if ( exInnerExt != null )
			{
				m_hResult = exInnerExt.ErrorCode;
				return;
			}

			DraveTecException exInnerRTG = exInner as DraveTecException;
			// Chains codes through nested framework exceptions: the inner message code becomes
			// this reason code and its hResult is carried up, so wrapping twice keeps the original
			// HRESULT.
			if ( exInnerRTG != null )
			{
				m_nReasonCode = exInnerRTG.m_nMsgCode;
				m_hResult = exInnerRTG.m_hResult;
			}
		}

		/// <summary>
		/// Each lookup has its own try block, so one denied permission replaces only that field
		/// with placeholder text and never stops the exception from being constructed.
		/// </summary>
		private void GetContext()
		{
			// as stack trace of an exception could be corrupted due to additional throwing (e.g. IExceptionHandler), there is a method
			// for re-writing InnerException's stack trace or recording the current stack trace, whenever it is not accessible
			if ( base.StackTrace == null )
			{
				if ( ( base.InnerException == null ) || ( base.InnerException.StackTrace == null ) )
					m_strStackTrace = Environment.StackTrace;
				else
					m_strStackTrace = base.InnerException.StackTrace;

			}

			// get console information
			try
			{
				m_strMachineName = Environment.MachineName;
			}
			catch ( System.Security.SecurityException exSecurity )
			{
				m_strMachineName = "Permission denied";
			}
			catch
			{
				m_strMachineName = "Information could not be accessed";
			}

			// get application domain information
			try
			{
				m_strAppDomainName = AppDomain.CurrentDomain.FriendlyName;
			}
			catch ( System.Security.SecurityException exSecurity )
			{
				m_strAppDomainName = "Permission denied";
			}
			catch
			{
				m_strAppDomainName = "Information could not be accessed";
			}

			// get thread information
			try
			{
				m_strThreadIdentity = Thread.CurrentPrincipal.Identity.Name;
			}
			catch ( System.Security.SecurityException exSecurity )
			{
				m_strThreadIdentity = "Permission denied";
			}
			catch
			{
				m_strThreadIdentity = "Information could not be accessed";
			}

			// get windows account information
			try
			{
				m_strWindowsIdentity = WindowsIdentity.GetCurrent().Name;
			}
			catch ( System.Security.SecurityException exSecurity )
			{
				m_strWindowsIdentity = "Permission denied";
			}
			catch
			{
				m_strWindowsIdentity = "Information could not be accessed";
			}
		}
		#endregion

		#region private members
		//
		// data members
		//

		// protected fields
		protected string m_strStackTrace;
		protected string m_strMachineName;
		protected string m_strAppDomainName;
		protected string m_strThreadIdentity;
		protected string m_strWindowsIdentity;
		protected NameValueCollection m_oParameters;

		protected MsgCode m_nMsgCode = MsgCode.Success;
		protected SeverityCode m_nSeverityCode = SeverityCode.Success;
		protected MsgCode m_nReasonCode = MsgCode.Success;
		protected int m_hResult = 0;
		/// <summary>
		/// Field initializers run before the constructor body, so this is the time the object was
		/// built, in local time, not the time it was logged.
		/// </summary>
		protected DateTime m_dtCreatedDateTime = DateTime.Now;
		#endregion
	}

	///////////////////////////
	//
	// Exception/Logging supportive types
	//

	#region Enum exception
	/// <summary>
	/// Defines severity codes which shall be used between applications as an agreement on log severities
	/// </summary>
	public enum SeverityCode
	{
		/// <summary>
		/// Indicates a successful operation
		/// </summary>
		Success = 0,
		/// <summary>
		/// Indicates an informational operation
		/// </summary>
		Info = 1,
		/// <summary>
		/// Indicates an operation that completed with a failure but not expected to go out of control
		/// </summary>
		Warning = 2,
		/// <summary>
		/// Indicates an operation that completed with a failure and may go out of control
		/// </summary>
		Error = 3
	}

	/// <summary>
	/// Values rise by one from Success = 0 until the explicit jumps to 1000 and 2000; inserting a
	/// member in the middle shifts every later code that is written to the event log.
	/// </summary>
	public enum MsgCode
	{
		Success = 0,
		AppStarted,
		AppStopped,
		ThreadStarted,
		ThreadStopped,
		InitializationStarted,
		InitializationSuccess,
		InitializationWarning,
		InitializationFailed,
		ConfigurationStarted,
		ConfigurationSuccess,
		ConfigurationWarning,
		ConfigurationFailed,
		ObjectNotFound,
		ObjectNotCreated,
		XmlNodeNotFound,
		XmlAttributeNotFound,
		DatabaseConnectionFailed,
		DatabaseOperationFailed,
		COMOperationFailed,
		RegisteredRemotableObject,
		RemotableObjectRegistrationFailed,
		DisconnectedRemotableObject,
		RemotableObjectDisconnectionFailed,
		FileOperationFailed,
		RegistryOperationFailed,
		DeviceOperationFailed,
		XmlNotSchemaCompliant,
		WebServiceMethodCallFailed,
		RequiredPropertyNotSet,
		ReportCreationFailed = 1000,
		ReportDispatchFailed,
		SchedulerNotificationFailed = 2000,
		InternalSchedulerError,
		SchedulerResumedNormalOperation
	}
	#endregion
}
