namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Validation
{
    /// <summary>
    /// Status of the validation of specified endpoint. Can be either Succeeded or Failed.
    /// </summary>
    public enum ValidationStatus
    {
        /// <summary>
        /// Device complies with specifications.
        /// </summary>
        Succeeded,

        /// <summary>
        /// Device does not comply with specifications.
        /// </summary>
        Failed
    }

}
