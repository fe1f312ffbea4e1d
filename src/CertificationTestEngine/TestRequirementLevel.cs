namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Used to identify if a test (or a parameter) is mandatory or optional .
    /// </summary>
    public enum TestRequirementLevel
    {
        /// <summary>
        /// Unknown comes first, so it is the default value of an unassigned field.
        /// </summary>
        Unknown,
        Optional,
        Mandatory,
        MandatoryIfSupported,
    }
}
