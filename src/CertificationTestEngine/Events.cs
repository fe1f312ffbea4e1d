namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Events of a test suite.
    /// </summary>
    public enum TestSuiteEventType
    {
        EvtCreate,
        EvtSetupDetails,
        EvtSetupSuccessful,
        EvtSetupFail,
        EvtSetupError,
        EvtSetupNotSupported,
        EvtTestsStopped,
        EvtEndTestSuite,
    }

    /// <summary>
    /// Events of a test.
    /// </summary>
    public enum TestEventType
    {
        EvtTestStarted,
        EvtTestCompleted,
    }

    /// <summary>
    /// An event of a test suite.
    /// </summary>
    public class TestSuiteEventInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TestSuiteEventInfo(TestSuiteEventType eventType, string info = null)
        {
            EventType = eventType;
            Info = info;
        }

        /// <summary>The event</summary>
        public TestSuiteEventType EventType { get; }

        /// <summary>What the event tells</summary>
        public string Info { get; set; }
    }

    /// <summary>
    /// An event of a test.
    /// </summary>
    public class TestEventInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TestEventInfo(TestEventType eventType, string details = null)
        {
            EventType = eventType;
            Details = details;
        }

        /// <summary>The event</summary>
        public TestEventType EventType { get; }

        /// <summary>What the event tells</summary>
        public string Details { get; }
    }
}
