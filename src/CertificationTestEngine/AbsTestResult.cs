#nullable enable

using Lantedor.UnitCertificationTool.Utils;

using System;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>The abstract test result</summary>
	public abstract class AbsTestResult
	{
		/// <summary>The status of the result</summary>
		protected ResultStatus m_status;

		/// <summary>
		/// Default constructor
		/// </summary>
		public AbsTestResult()
		{
			// Status is virtual, so this assignment runs any derived override before the derived
			// constructor body has run. A new result counts as Success until something sets
			// another status.
			Status = ResultStatus.Success;
		}

		/// <summary>
		/// Gets the string version of the ResultStatus
		/// </summary>
		/// <param name="status">The ResultStatus</param>
		/// <returns>The string</returns>
		public static string GetString(ResultStatus status)
		{
			// Maps a status to the label of its report group. Any status not listed here, such as
			// NotAvailable, gets "None".
			switch (status)
			{
				case ResultStatus.Failure:
					return "Failed test cases";
				case ResultStatus.Success:
					return "Successful test cases";
				case ResultStatus.SuccessWithWarnings:
					return "Successful test cases with warnings";
				case ResultStatus.NotSupported:
					return "Not supported test cases";
				case ResultStatus.Cancelled:
					return "Cancelled test cases";
				case ResultStatus.SuccessWithRetries:
					return "Successful test cases with retries";
				default:
					return "None";
			}
		}

		/// <summary>The test result constructor</summary>
		/// <param name="suiteName">The name of the suite</param>
		/// <param name="name">The name</param>
		/// <param name="description">The description</param>
		public AbsTestResult(string suiteName, string name, string description)
		{
			// As in the default constructor, a result starts as Success through the virtual Status
			// setter.
			Status = ResultStatus.Success;
			SuiteName = suiteName;
			Name = name;
			Description = description;
		}

		/// <summary>
		/// The test result copy constructor
		/// </summary>
		/// <param name="result"></param>
		public AbsTestResult(AbsTestResult result)
		{
			// Copies every stored property, Status included. A property added to this class must
			// also be added here, or copies will drop it.
			Name = result.Name;
			SuiteName = result.SuiteName;
			Value = result.Value;
			Description = result.Description;
			Status = result.Status;
			Details = result.Details;
			TelnetTrace = result.TelnetTrace;
			ElapsedTime = result.ElapsedTime;
		}

		/// <summary>A name associated with the result</summary>
		public string? Name { get; set; }

		/// <summary>A name of the suite associated with the result</summary>
		public string? SuiteName { get; set; }

		/// <summary>A value of the result</summary>
		public string? Value { get; set; }

		/// <summary>A description associated with the result</summary>
		public string? Description { get; set; }

		/// <summary>The status of the result</summary>
		public virtual ResultStatus Status { get => m_status; set => m_status = value; }

		/// <summary>The detailed description</summary>
		public string? Details { get; set; }

		/// <summary>The telnet trace</summary>
		public string? TelnetTrace { get; set; }

		/// <summary>How long it took to execute the test, in seconds</summary>
		public TimeSpan ElapsedTime { get; set; }

		/// <summary>
		/// Sets the status
		/// </summary>
		/// <param name="status">The status</param>
		/// <returns> the result</returns>
		public AbsTestResult SetStatus(ResultStatus status)
		{
			// Returns this instance so the status can be set within a chained expression.
			Status = status;
			return this;
		}

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns>The test results</returns>
		override public string ToString()
		{
			// ElapsedTime uses the default TimeSpan format, e.g. 00:00:12.5000000. Null names
			// print as nothing.
			return $"{SuiteName} {Name} {Status} {ElapsedTime}";
		}

		/// <summary>
		/// Helper function to determine if a test was a success without a retry
		/// </summary>
		/// <returns></returns>
		public bool IsTestSuccessfulWithoutRetry()
		{
			// SuccessWithRetries is not counted here, so a test that passed only after a retry
			// returns false.
			return Status.Equals(ResultStatus.Success) ||
				   Status.Equals(ResultStatus.SuccessWithWarnings);
		}
	}
}
