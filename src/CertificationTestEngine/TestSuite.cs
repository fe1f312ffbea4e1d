using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
#if !NETSTANDARD
using Lantedor.Media.Common;
using Lantedor.UnitCertificationTool.ManagedOnlyUtils;
#endif
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Logging;
using Lantedor.VideoSurveillance.Common;
using Guid = System.Guid;
using Helpers = Lantedor.UnitCertificationTool.Utils.Helpers;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    public abstract class TestSuite : ILogger
    {
        #region properties

        public delegate Task<AbsTestResult> Test(CancellationToken cancellationToken);

        protected TestEngine m_engine; // Object containing all the engine components
        protected Test m_currentRunningTest;

        public abstract Task SetupAsync(CancellationToken cancellationToken);
        public abstract Task TearDownAsync();

        public abstract Task BeforeSetupAsync(CancellationToken cancellationToken);
        public abstract Task AfterSetupAsync(CancellationToken cancellationToken);
        protected abstract Task BeforeTestAsync(TestDescription testDescription, CancellationToken cancellationToken);
        protected abstract Task AfterTestAsync(TestDescription testDescription, AbsTestResult testResult, CancellationToken cancellationToken);

        /// <summary>
        /// Firmware version of the camera
        /// </summary>
        public string CameraFirmwareVersion { get; protected set; }

        public List<string> TracesToDelete = new List<string>();

        private StringBuilder m_suiteDetails = new StringBuilder();

        #endregion

        #region Events

        public delegate void TestSuiteEventHandler(object testSuite, TestSuiteEventInfo eventInfo);
        public event TestSuiteEventHandler TestSuiteEvent;
        public delegate void TestEventHandler(TestEventInfo eventInfo);
        public event TestEventHandler TestEvent;

        protected void OnTestSuiteEvent(TestSuite testSuite, TestSuiteEventInfo eventInfo)
        {
            switch (eventInfo.EventType)
            {
                case TestSuiteEventType.EvtCreate:
                    m_engine.Logger.CreateTestSuite(testSuite.GetTestSuiteNameAttribute(), testSuite.GetTestSuiteDescriptionAttribute());
                    break;
                case TestSuiteEventType.EvtSetupDetails:
                    m_suiteDetails.AppendLine(eventInfo.Info);
                    break;
                case TestSuiteEventType.EvtSetupSuccessful:
                    m_suiteDetails.AppendLine(eventInfo.Info);
                    m_engine.Logger.LogTestSuiteSetupEvent(TestEngine.TestSetupStr, ResultStatus.Success, m_suiteDetails.ToString(), 0);
                    m_suiteDetails?.Clear();
                    break;
                case TestSuiteEventType.EvtEndTestSuite:
                    {
                        var desc = GetTestDescription();
                        var requirement = string.Empty;
                        if (desc != null)
                        {
                            requirement = Enum.GetName(typeof(TestRequirementLevel), desc.RequirementLevel);
                        }

                        m_engine.Logger.EndCurrentTestSuite(GetTestSuiteNameAttribute(), GetTestSuiteDescriptionAttribute(), requirement);
                        break;
                    }
                case TestSuiteEventType.EvtSetupFail:
                    {
                        var details = m_suiteDetails != null && m_suiteDetails.Length > 0 ? m_suiteDetails.ToString() : string.Empty;
                        eventInfo.Info = details;
                        m_engine.Logger.LogTestSuiteSetupEvent(TestEngine.TestSetupStr, ResultStatus.Failure, details, m_engine.Statistics.GetCurrentTestNumber());
                        SetTestsTo(testSuite, ResultStatus.Failure, details);
                        m_suiteDetails?.Clear();
                        break;
                    }
                case TestSuiteEventType.EvtSetupError:
                    {
                        var details = m_suiteDetails != null && m_suiteDetails.Length > 0 ? m_suiteDetails.ToString() : string.Empty;
                        m_engine.Logger.LogTestSuiteSetupEvent(TestEngine.TestSetupStr, ResultStatus.Success, details, m_engine.Statistics.GetCurrentTestNumber());
                        SetTestsTo(testSuite, ResultStatus.Success, details);
                        m_suiteDetails?.Clear();
                        break;
                    }
                case TestSuiteEventType.EvtSetupNotSupported:
                    {
                        var details = m_suiteDetails != null && m_suiteDetails.Length > 0 ? m_suiteDetails.ToString() : string.Empty;
                        eventInfo.Info = details;
                        m_engine.Logger.LogTestSuiteSetupEvent(TestEngine.TestSetupStr, ResultStatus.NotSupported, details, m_engine.Statistics.GetCurrentTestNumber());
                        SetTestsTo(testSuite, ResultStatus.NotSupported, details);
                        m_suiteDetails?.Clear();
                        break;
                    }
                case TestSuiteEventType.EvtTestsStopped:
                    m_engine.Logger.Log("======= Tests Stopped =======", 0);
                    m_engine.Logger.Log(LoggerHelpers.SectionSeparator, 0);
                    break;
            }

            TestSuiteEvent?.Invoke(testSuite, eventInfo);
        }

        private void SetTestsTo(TestSuite testSuite, ResultStatus status, string suiteDetails)
        {
            using (var cts = new CancellationTokenSource())
            {
                foreach (var test in testSuite.TestList)
                {
                    var desc = (TestDescription)test.Method.GetCustomAttributes(typeof(TestDescription), true)[0];
                    m_engine.Logger.CreateTestCase();

                    var tResult = new TestResult(testSuite.GetTestSuiteNameAttribute(), desc)
                    {
                        Status = status
                    };

                    m_engine.ProcessTestResults(tResult, cts.Token);
                    var additionalInformation = status == ResultStatus.Failure ? $"Test suite failed{Environment.NewLine}" : $"Test suite not supported{Environment.NewLine}";
                    var testDetails = suiteDetails.Insert(0, additionalInformation);
                    tResult.Details += testDetails;
                    m_engine.Logger.EndCurrentTestCase(desc.Name, desc.Description, m_engine.Statistics.GetCurrentTestNumber(), tResult.Status, tResult.ElapsedTime.TotalSeconds, append: true);
                }
            }
        }

        public void OnTestEvent(object testResult, TestEventInfo eventInfo)
        {
            TestEvent?.Invoke(eventInfo);

            if (eventInfo.EventType == TestEventType.EvtTestCompleted && testResult is AbsTestResult tr)
                m_engine.Logger.EndCurrentTestCase(tr.Name, tr.Description, m_engine.Statistics.GetCurrentTestNumber(), tr.Status, tr.ElapsedTime.TotalSeconds, append: true);
        }

        #endregion

        #region Protected Members

        protected bool InterruptAtFirstError { get; }

        #endregion Protected Members

        public List<Test> TestList { get; }

        public TestSuite(TestEngine engine)
        {
            m_engine = engine;
            TestList = new List<Test>();
            InterruptAtFirstError = engine.Config.GetBoolean("GUCT.InterruptAtFirstError");
        }
        public void OrderTests()
        {
            TestList.Sort(new TestOrderComparer());
        }
        public async Task Execute(CancellationToken cancellationToken)
        {
            var fSetupSuccess = false;

            var testSuiteName = GetTestSuiteNameAttribute();
            if (GetTestSuiteDescription().RequiresHumanInteraction)
            {
                testSuiteName = string.IsNullOrEmpty(testSuiteName) ? "UnknownTestSuite" : testSuiteName + " (Requires human interaction)";
            }
            else
            {
                testSuiteName = string.IsNullOrEmpty(testSuiteName) ? "UnknownTestSuite" : testSuiteName;
            }

            OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtCreate, testSuiteName));

            try
            {
                m_engine.UpdateCurrentTestCase(new TestCase(testSuiteName, new TestDescription()));

                m_engine.SetProgress("Setup", 0);

                m_engine.ProgressPercentage = 0;

                await BeforeSetupAsync(cancellationToken);

                await SetupAsync(cancellationToken);

                m_engine.ProgressPercentage = 100;

                fSetupSuccess = true;
            }
            catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
            {
            }
            catch (TestException ge)
            {
                OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupDetails, ge.Details));
                if (ge.Status.Equals(ResultStatus.NotSupported))
                {
                    m_engine.SetProgress(testSuiteName + " has failed the setup phase because it is not supported", 100);
                    OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupNotSupported));
                }
                else
                {
                    m_engine.SetProgress(testSuiteName + " has failed the setup phase", 100);
                    OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupFail));
                }
            }
            catch (Exception ge)
            {
                OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupDetails, ge.Message));
                GlobalLogger.LogToFile(ge);
                m_engine.SetProgress(testSuiteName + " encountered an exception during the setup phase", 100);
                OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupFail));
            }
            finally
            {
                await AfterSetupAsync(cancellationToken);
            }

            if (fSetupSuccess)
            {
                OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtSetupSuccessful, (testSuiteName + " - setup complete.")));

                try
                {
                    await Run(cancellationToken);
                }
                catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
                {
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtTestsStopped));
            }

            try
            {
                await TearDownAsync();
            }
            catch (Exception ge)
            {
                LogUnexpectedException(ge);
            }

            OnTestSuiteEvent(this, new TestSuiteEventInfo(TestSuiteEventType.EvtEndTestSuite, testSuiteName));
        }

        private async Task Run(CancellationToken cancellationToken)
        {
            string testSuiteName = GetTestSuiteNameAttribute();

            int nbRetries = m_engine.Config.GetInt("GUCT.MaximumNumberOfRetriesPerTest");

            foreach (Test test in TestList)
            {
                AbsTestResult result = null;
                var unexpectedExceptionHasBeenThrown = false;
                m_currentRunningTest = test;

                if (m_engine.ExecutionPaused)
                {
                    m_engine.ThreadPauseHandle.WaitOne();
                }

                object[] tDescriptions = test.Method.GetCustomAttributes(typeof(TestDescription), true);
                TestDescription testDescription = tDescriptions[0] as TestDescription;
                var testName = testDescription.Name;
                m_engine.UpdateCurrentTestCase(new TestCase(testSuiteName, testDescription));

                var testStartTime = DateTime.Now;
                OnTestEvent(null, new TestEventInfo(TestEventType.EvtTestStarted, "Starting '" + testName + "' test of the '" + GetTestSuiteNameAttribute() + "'."));

                var triesCount = 0;
                if (!cancellationToken.IsCancellationRequested)
                {
                    do
                    {
                        try
                        {
                            m_engine.SetProgress("Preparing " + testName + "...", 0);

                            await BeforeTestAsync(testDescription, cancellationToken);

                            m_engine.SetProgress("Running " + testName + "...", 0);

                            try
                            {
                                result = await test(cancellationToken);
                            }
                            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                            {
                            }

                            m_engine.SetProgress(testName + " Completed", 100);
                        }
                        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                        {
                        }
                        catch (Exception e)
                        {
                            LogUnexpectedException(e);
                            unexpectedExceptionHasBeenThrown = true;
                        }
                        finally
                        {
                            if (nbRetries > 0)
                            {
                                Log($"Test try #{triesCount} completed.\r\n-------------------------------------------------------\r\n");
                            }

                            await AfterTestAsync(testDescription, result, cancellationToken);
                            ++triesCount;
                        }

                    }
                    while (triesCount <= nbRetries &&
                            !unexpectedExceptionHasBeenThrown &&
                            !cancellationToken.IsCancellationRequested &&
                            result != null &&
                            !result.IsTestSuccessfulWithoutRetry() &&
                            result.Status != ResultStatus.NotSupported);
                }

                if (result == null)
                {
                    result = new TestResult();
                }

                if (cancellationToken.IsCancellationRequested | unexpectedExceptionHasBeenThrown)
                {
                    result.Name = testName;
                    result.SuiteName = testSuiteName;
                    m_engine.SetProgress(testName + " Completed", 100);
                    result.Status = cancellationToken.IsCancellationRequested ? ResultStatus.Cancelled : ResultStatus.Failure;
                }

                if (result.IsTestSuccessfulWithoutRetry() && triesCount > 1)
                {
                    result.Status = ResultStatus.SuccessWithRetries;
                }

                var testEndTime = DateTime.Now;
                result.ElapsedTime = testEndTime - testStartTime;

                if (cancellationToken.IsCancellationRequested)
                {
                    result.Status = ResultStatus.Cancelled;
                }

                if (result.Status == ResultStatus.NotAvailable)
                {
                    result.Status = ResultStatus.Failure;
                }

                m_engine.ProcessTestResults(result, cancellationToken);
                OnTestEvent(result, new TestEventInfo(TestEventType.EvtTestCompleted));
                result = null;
            }
        }

        public void LogUnexpectedException(Exception e)
        {
            if (e == null)
            {
                return;
            }

            var sb = new StringBuilder();
            if (e is GUCTException)
            {
                sb.AppendLine("FAILURE: " + e.Message);
            }
            else
            {
                sb.AppendLine("FAILURE: Encountered unexpected exception: " + Helpers.GetPrettyPrintedException(e));
            }

            m_engine.Logger.Log(sb.ToString(), 0);
        }


        protected void LogException(Exception e, AbsTestResult testResult)
        {
            var msg = new StringBuilder();

            TestCaseException.GenericHandler(e, testResult, msg);

            this.Log(msg.ToString(), 0);
        }

        public void LogTelnetTrace(string trace)
        {
            m_engine.Logger.LogTelnetTrace(trace);
        }

        public void Log(string message, int indentLvl = 0)
        {
            m_engine.Logger.Log(message, indentLvl);
        }

        public void LogByLine(string message, int indentLvl = 0)
        {
            var lstMsg = message.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var msg in lstMsg)
                Log(msg, indentLvl);
        }

        public void LogAppend(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogAppend(message, indentLvl);
        }

        public void LogFailure(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogFailure(message, indentLvl);
        }

        public void LogInternalFailure(string message, int indentLvl = 0)
        {
            LogFailure("Lantedor Unit Certification Tool has encountered an unexpected error. Please contact the Lantedor partners helpdesk to report the issue." + message, indentLvl);
        }

        public void LogWarning(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogWarning(message, indentLvl);
        }

        public void LogInfo(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogInfo(message, indentLvl);
        }

        public void LogSuccess(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogSuccess(message, indentLvl);
        }

        public void LogNotSupported(string message, int indentLvl = 0)
        {
            m_engine.Logger.LogNotSupported(message, indentLvl);
        }
        public void Wait(CancellationToken cToken, int ms = 1000)
        {
            cToken.WaitHandle.WaitOne(ms);
        }

        public void AddTest(Test testMethod)
        {
            TestList.Add(testMethod);
        }

        public int GetNumberOfTests()
        {
            return TestList.Count;
        }

        public string GetTestSuiteDescriptionAttribute()
        {
            var testDesc = GetTestSuiteDescription();

            return testDesc == null ? "" : testDesc.Description;
        }

        /// <summary>
        /// Generic function to retrieve a TestSuiteDescription attribute
        /// on the currently running test suite.
        /// </summary>
        /// <returns></returns>
        public TestSuiteDescription GetTestSuiteDescription()
        {
            var objs = this.GetType().GetCustomAttributes(typeof(TestSuiteDescription), true);

            return (TestSuiteDescription)objs[0];
        }

        /// <summary>
        /// Generic function to retrieve a TestSuiteConfiguration attribute
        /// on the currently running test suite.
        /// </summary>
        /// <returns></returns>
        public TestSuiteConfiguration GetTestSuiteConfiguration()
        {
            var tsConfig = GetType().GetCustomAttributes(typeof(TestSuiteConfiguration), false);

            return tsConfig.Length == 0 ? null : (TestSuiteConfiguration)tsConfig[0];
        }

        public virtual string GetTestSuiteNameAttribute()
        {
            TestSuiteDescription tDescription = GetTestSuiteDescription();

            return tDescription == null ? "" : tDescription.Name;
        }

        /// <summary>
        /// Generic function to retrieve a TestDescription attribute
        /// on the currently running test.
        /// </summary>
        /// <returns></returns>
        public TestDescription GetTestDescription()
        {
            TestDescription testDescription = null;

            if (m_currentRunningTest == null)
                return null;

            object[] tDescriptions = m_currentRunningTest.Method.GetCustomAttributes(typeof(TestDescription), true);

            if (tDescriptions.Length > 0)
                testDescription = (TestDescription)tDescriptions[0];

            return testDescription;
        }

        /// <summary>
        /// Generic function use to construct a TestResult object from
        /// the name of the current test suite.
        /// </summary>
        /// <returns></returns>
        public TestResult BuildTestResult(ResultStatus status = ResultStatus.Success)
        {
            return new TestResult(GetTestSuiteNameAttribute(), GetTestDescription()) { Status = status };
        }

        /// <summary>
        /// Generic function use to construct a CompositeTestResult object from
        /// the name of the current test suite.
        /// </summary>
        /// <returns></returns>
        public CompositeTestResult BuildCompositeTestResult()
        {
            return new CompositeTestResult(GetTestSuiteNameAttribute(), GetTestDescription());
        }

        /// <summary>
        /// Generic function use to construct a CompositeTestResultWithAtLeastOneSuccess object from
        /// the name of the current test suite.
        /// </summary>
        /// <returns></returns>
        public CompositeTestResultWithAtLeastOneSuccess BuildCompositeTestResultWithAtLeastOneSuccess()
        {
            return new CompositeTestResultWithAtLeastOneSuccess(GetTestSuiteNameAttribute(), GetTestDescription());
        }

        /// <summary>
        /// Checks the result of a test and determines if the execution of the next tests should continue
        /// </summary>
        /// <param name="result">Test result object</param>
        /// <returns>True if the suite should be interrupted</returns>
        protected bool MustBeInterrupted(AbsTestResult result)
        {
            return InterruptAtFirstError && result.Status == ResultStatus.Failure;
        }

        protected bool GuidIsEmpty(Guid unitGuid)
        {
            return unitGuid == Guid.Empty;
        }
    }

    public class TestSuiteOrderComparer : IComparer<TestSuite>
    {
        int IComparer<TestSuite>.Compare(TestSuite a, TestSuite b)
        {
            var returnVal = 1;
            var tsda1 = a.GetTestSuiteDescription();
            var tsda2 = b.GetTestSuiteDescription();

            if (tsda1.RequiresHumanInteraction != tsda2.RequiresHumanInteraction &&
                tsda1.Order != 0 &&
                tsda2.Order != 0)
            {
                if (tsda1.RequiresHumanInteraction)
                    returnVal = -1;
            }
            else
            {
                if (tsda1.Order > tsda2.Order)
                    returnVal = 1;
                else if (tsda1.Order < tsda2.Order)
                    returnVal = -1;
                else returnVal = 0;
            }
            return returnVal;
        }
    }

    public class TestOrderComparer : IComparer<TestSuite.Test>
    {
        int IComparer<TestSuite.Test>.Compare(TestSuite.Test a, TestSuite.Test b)
        {
            var desc1 = a.Method.GetCustomAttributes(typeof(TestDescription), true).FirstOrDefault() as TestDescription;
            var desc2 = b.Method.GetCustomAttributes(typeof(TestDescription), true).FirstOrDefault() as TestDescription;

            if (desc1 == null || desc2 == null)
            {
                return string.Compare(a.Method.Name, b.Method.Name, StringComparison.CurrentCulture);
            }

            return desc1.Order - desc2.Order;
        }
    }
}
