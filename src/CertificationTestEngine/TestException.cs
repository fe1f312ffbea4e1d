using System;
using System.Text;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Logging;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>
	///  Unit Certification Test Tool Base Exception
	/// </summary>
	public abstract class TestException : GUCTException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TestException(ResultStatus status, string details, Exception innerException) : base(details, innerException)
		{
			// Details holds the same text passed to the base as the message.
			Status = status;
			Details = details;
		}

		/// <summary>
		/// Status code
		/// </summary>
		public ResultStatus Status { get; set; }

		/// <summary>
		/// Message details
		/// </summary>
		public string Details { get; set; }
	}

	/// <summary>
	/// Unit Certification Test Tool Base Exception
	/// </summary>
	public class TestCaseException : TestException
	{
		/// <summary>
		/// Padding applied to the log entry
		/// </summary>
		public int LogPadding { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public TestCaseException(ResultStatus status, string details, int logPadding = 0, Exception innerException = null) : base(status, details, innerException)
		{
			// LogPadding is the total width of the prefix after PadLeft, not a count of spaces.
			// "FAILURE: " is 9 characters, so 12 adds 3 leading spaces, and 0 or any value up to 9
			// leaves it unchanged.
			LogPadding = logPadding;
		}

		/// <summary>
		/// Test case that fails or is not supported
		/// </summary>
		public static void GenericHandler(Exception ex, AbsTestResult result, TestOutputBuilder description)
		{
			// Every handler overload goes through GetErrorMessage, so each one also overwrites
			// result.Status.
			description.AppendLine(GetErrorMessage(ex, result));
		}

		///  <summary>
		/// Test case that fails or is not supported
		/// </summary>
		public static void GenericHandler(Exception ex, AbsTestResult result, StringBuilder description)
		{
			description.AppendLine(GetErrorMessage(ex, result));
		}

		///  <summary>
		/// Test case that fails or is not supported
		/// </summary>
		public static void GenericHandler(TestSuite testsuite, Exception ex, AbsTestResult result)
		{
			testsuite.Log(GetErrorMessage(ex, result));
		}

		///  <summary>
		/// Get a description of the error
		/// </summary>
		public static string GetErrorMessage(Exception ex, AbsTestResult result)
		{
			// Cancellation is checked first so an aborted test is reported as Cancelled, whatever
			// exception type wraps it.
			if (ex is OperationCanceledException || ex is System.Threading.Tasks.TaskCanceledException)
			{
				result.Status = ResultStatus.Cancelled;
				return $"{LogMsg.END_OF_SECTION}This test case has been aborted by the user";
			}

			// test cases must throw a TestException or TaskCanceledException...
			else if (ex is TestCaseException tex)
			{
				// TestCaseException derives from GUCTException through TestException, so it must
				// be tested before the GUCTException branch. Otherwise its Status and padding
				// would be lost.
				result.Status = tex.Status;
				string description = GetLogEntryPrefix(result.Status).PadLeft(tex.LogPadding) + tex.Details;
				return description;
			}
			else if (ex is GUCTException)
			{
				// Unhandled or expected GUCT exceptions related to unsupported operations
				result.Status = ResultStatus.Failure;
				// Any other GUCTException, including TestSuiteException and PingException, is
				// reported as Failure, and its own Status is not used.
				return "FAILURE: " + ex.Message;
			}

			// Otherwise, exception may come from TestCore or Reporting module so we inform user
			result.Status = ResultStatus.Failure;
			return $"FAILURE: Encountered unexpected exception: {Helpers.GetPrettyPrintedException(ex)}";
		}

		///  <summary>
		/// Gets the log entry prefix
		/// </summary>
		public static string GetLogEntryPrefix(ResultStatus status)
		{
			// Success and Cancelled get no prefix. Both warning statuses share "WARNING: ".
			return status switch
			{
				ResultStatus.Failure           => "FAILURE: ",
				ResultStatus.NotSupported      => "NOT SUPPORTED: ",
				ResultStatus.Success           => "",
				ResultStatus.SuccessWithWarnings or
				ResultStatus.SuccessWithRetries => "WARNING: ",
				ResultStatus.Cancelled         => "",
				_                              => "",
			};
		}
	}

	/// <summary>
	/// Unit Certification Test Tool Base Exception
	/// </summary>
	public class TestSuiteException : TestException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TestSuiteException(ResultStatus status, string details, Exception innerException = null) : base(status, details, innerException)
		{
		}
	}
}
