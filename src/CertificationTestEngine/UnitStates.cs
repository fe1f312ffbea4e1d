namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Enum for possible UnitStates
    /// </summary>
    public enum UnitStates
    {
        /// <summary>
        /// NoCommunication is zero, so an unassigned state reads as a device that can't be reached.
        /// </summary>
        NoCommunication,           // the device can't be reached
        WaitingConnection,         // the device is being contacted
        WaitingCapabilities,       // the device is currently being asked for capabilities
        CommunicationReady,        // device is accessible and all capabilities are retrieved
    }
}
