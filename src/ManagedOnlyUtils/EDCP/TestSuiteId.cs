namespace Lantedor.UnitCertificationTool.ManagedOnlyUtils.EDCP
{
    /// <summary>
    /// Identifier of an EDCP test suite.
    /// </summary>
    public enum TestSuiteId
    {
    }
}
