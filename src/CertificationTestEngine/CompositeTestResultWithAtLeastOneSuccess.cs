#nullable enable

using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>
	/// A composite test result where at least one test success is deemed as a success
	/// </summary>
	public class CompositeTestResultWithAtLeastOneSuccess : CompositeTestResult
	{

		/// <summary>Test result overloaded constructor</summary>
		public CompositeTestResultWithAtLeastOneSuccess(string suiteName, TestDescription testDesc) : base(suiteName, testDesc)
		{
		}

		/// <summary>
		/// Comparing the result status
		/// </summary>
		/// <returns> The new composite result</returns>
		protected override ResultStatus CompareResultStatus(ResultStatus result1, ResultStatus result2)
		{
			var compositeStatus = ResultStatus.NotAvailable;

			// Case 1 - The current intermediate result is not available, return the result status
			// The result status is not available only during the result constructor
			if (result1 == ResultStatus.NotAvailable || result2 == ResultStatus.NotAvailable)
			{
				compositeStatus = (result1 == ResultStatus.NotAvailable) ? result2 : result1;
			}
			// Case 2 - The result is not supported, return the result
			// don't overwrite it with pass or fail
			else if (result1 == ResultStatus.NotSupported || result2 == ResultStatus.NotSupported)
			{
				compositeStatus = (result1 == ResultStatus.NotSupported) ? result2 : result1;
			}
			// Case 3 - Return Failure if both results are failures
			else if (result1 == ResultStatus.Failure && result2 == ResultStatus.Failure)
			{
				// Only two failures stay a failure. A single success anywhere lifts the combined
				// result.
				compositeStatus = ResultStatus.Failure;
			}
			// Case 4 - Return SuccessWithWarning if the resulting status is a combination of both failure and success
			else if (result1 == ResultStatus.Failure || result2 == ResultStatus.Failure)
			{
				// Failure with a status at or above SuccessWithWarnings gives SuccessWithWarnings.
				// Because the status accumulates, later failures cannot pull it back down to
				// Failure once a success has been added.
				if (result1 >= ResultStatus.SuccessWithWarnings || result2 >= ResultStatus.SuccessWithWarnings)
				{
					compositeStatus = ResultStatus.SuccessWithWarnings;
				}
				else
				{
					compositeStatus = ResultStatus.Failure;
				}
			}
			// As the ResultStatus enum is ordered from failure to success,
			// return the lowest value not in 1 or 2
			else
			{
				// With no Failure involved, the lowest status wins as in the base class.
				compositeStatus = (result1 < result2) ? result1 : result2;
			}

			return compositeStatus;
		}
	}
}
