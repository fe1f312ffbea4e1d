namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Status of a test result, ordered from failure to success.
    /// </summary>
    public enum ResultStatus
    {
        Failure,
        Cancelled,
        NotSupported,
        NotAvailable,
        SuccessWithWarnings,
        SuccessWithRetries,
        Success,
    }
}
