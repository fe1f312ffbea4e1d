namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Setting is visible in GUI, not visible, or is marked as a debug only config
    /// </summary>
    public enum Visibility
    {
        /// <summary>
        /// Setting will not be visible in GUI 
        /// </summary>
        NotVisible,

        /// <summary>
        /// Setting will be visible in GUI by default
        /// </summary>
        Visible,

        /// <summary>
        /// Setting is marked as a debug only config. 
        /// Will only be bisible if ShowAllParams user setting is set to true
        /// </summary>
        DebugOnly,
    }
}
