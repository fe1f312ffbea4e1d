#nullable enable

using Lantedor.UnitCertificationTool.Utils;

using System.Linq;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
  /// <summary>
  /// The result component of a Composite result
  /// </summary>
  public class CompositeTestResult : AbsTestResult
  {
    /// <summary>
    /// The status of the overall result is the aggregate of all the results.
    /// </summary>
    public override ResultStatus Status
    {
      // The reported status merges the directly set status with the accumulated intermediate
      // status, so either one can pull the result down.
      get => CompareResultStatus(m_status, m_intermediateStatus);
    }

    /// <summary>
    ///  Intermediate result status used for the result calculation prior to setting the overall result
    /// </summary>
    private ResultStatus m_intermediateStatus = ResultStatus.NotAvailable;

    /// <summary>Test result constructor</summary>
    public CompositeTestResult() : base()
    {
      // NotAvailable is neutral in CompareResultStatus, so the getter reports only the
      // intermediate results until a status is set.
      Status = ResultStatus.NotAvailable;
    }

    /// <summary>Test result overloaded constructor</summary>
    public CompositeTestResult(string suiteName, TestDescription testDesc) : base(suiteName, testDesc.Name, testDesc.Description)
    {
      Status = ResultStatus.NotAvailable;
    }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="result">Result to copy</param>
    public CompositeTestResult(CompositeTestResult result) : base(result)
    {
      m_intermediateStatus = result.m_intermediateStatus;
    }

    /// <summary>
    ///  Adds intermediate test results to the composite result
    /// </summary>
    /// <param name="result"> The result</param>
    /// <returns> The new composite result</returns>
    public CompositeTestResult AddIntermediateResult(ResultStatus result)
    {
      // CompareResultStatus treats both arguments alike, so the order in which results are added
      // does not change the outcome.
      m_intermediateStatus = CompareResultStatus(result, m_intermediateStatus);
      return this;
    }

    /// <summary>
    /// Add the Intermediate Result
    /// </summary>
    /// <param name="result">Intermediate result</param>
    /// <returns>The composite result</returns>
    public CompositeTestResult AddIntermediateResult(AbsTestResult result)
    {
      AddIntermediateResult( result.Status);
      return this;
    }

    /// <summary>
    /// Comparing the result status
    /// Learn more before changing anything!!
    /// </summary>
    /// <returns> The new composite result</returns>
    protected virtual ResultStatus CompareResultStatus(ResultStatus result1, ResultStatus result2)
    {
      ResultStatus compositeStatus = ResultStatus.NotAvailable;

      // Case 1 - The current intermediate result is not available, return the result status
      // The result status is not available only during the result constructor
      if (result1 == ResultStatus.NotAvailable || result2 == ResultStatus.NotAvailable)
      {
        // NotAvailable yields to the other value: (NotAvailable, Failure) gives Failure, and two
        // NotAvailable give NotAvailable.
        compositeStatus = (result1 == ResultStatus.NotAvailable) ? result2 : result1;
      }
      // Case 2 - The result is not supported, return the result
      // don't overwrite it with pass or fail
      else if (result1 == ResultStatus.NotSupported || result2 == ResultStatus.NotSupported)
      {
        // NotSupported yields to any real pass or fail, and it survives only if both inputs are
        // NotSupported.
        compositeStatus = (result1 == ResultStatus.NotSupported) ? result2 : result1;
      }
      // As the ResultStatus enum is ordered from failure to success,
      // return the lowest value not in 1 or 2
      else
      {
        // The lowest status wins, e.g. Success with Failure gives Failure. This relies on the
        // enum's declaration order.
        compositeStatus = (result1 < result2) ? result1 : result2;
      }

      return compositeStatus;
    }
  }
}
