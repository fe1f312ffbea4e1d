/*
 * Runs a certification session against one unit. The constructor builds the HTTP client, session
 * logger and encryption certificate from the session configuration. Suites are added and
 * optionally ordered, then Run executes them in list order and forwards suite and test events to
 * this engine's events and to the logger. Tests report through ProcessTestResults, which attaches
 * the accumulated detail and telnet buffers, updates Statistics and raises TestCompleted. One
 * cancellation source is shared by PingCamera, Run, WaitAsync callers and Abort. Master keys
 * raised by the encryption manager are cached by Guid and re-raised.
 */
using ExtensionWrapper;

using Lantedor.Media;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Configurable;
using Lantedor.UnitCertificationTool.Utils.Encryption;
using Lantedor.UnitCertificationTool.Utils.Logging;
using Lantedor.VideoSurveillance.Common.Crypto;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    public class TestEngine : ITestEngine
    {
        /// <summary>
        /// Name of the setup step of a suite in the test log.
        /// </summary>
        public const string TestSetupStr = "Test Setup";

        /// <summary>
        /// Built in the full constructor from the log prefix, unit IP and current time; it stays
        /// null with the parameterless constructor.
        /// </summary>
        public readonly string SessionName;

        public delegate void PingStartedDelegate(object sender, PingStatistics stats);
        public delegate void PingFailedDelegate(object sender, PingStatistics stats, HttpClientException e);
        public delegate void PingEndedDelegate(object sender, PingStatistics stats);
        public delegate void TestCompletedDelegate(object sender, AbsTestResult result);
        public delegate void ProgressMadeDelegate(object sender, string progressName, int percentage);
        public delegate void TestDelegate(object sender, string info);
        public delegate void TestDetailsDelegate(object sender);

        private List<AbsTestResult> m_testResults = new List<AbsTestResult>();
        private List<TestSuite> m_testSuiteList;
        private UnitConfig m_unitConfig;
        private HttpClient m_httpClient;
        private string m_logPrefix;
        /// <summary>
        /// Detail text for the test in progress. ProcessTestResults moves it into the result and
        /// clears it, while UpdateTestCaseDetails copies it without clearing.
        /// </summary>
        private StringBuilder m_testDetails = new StringBuilder();
        private StringBuilder m_telnetTraces = new StringBuilder();
        /// <summary>
        /// Static, so every engine instance shares the same handle; it starts unsignaled.
        /// </summary>
        private static EventWaitHandle s_threadPauseHandle = new ManualResetEvent(initialState: false);
        private string m_progressStepName = string.Empty;
        private int m_progressPercentage;
        /// <summary>
        /// Cancelling this source through Abort makes Run skip the remaining suites and makes
        /// PingCamera end as ABORTED.
        /// </summary>
        protected CancellationTokenSource m_cancellationTokenSource;

        // Encryption
        private readonly Dictionary<Guid, GuctSrtpKey> m_srtpMasterKeys = new Dictionary<Guid, GuctSrtpKey>();
        private readonly EncryptionManager m_encryptionManager = new EncryptionManager();

        // Data logging
        public TestsDataLogger TestsDataLogger { get; } = new TestsDataLogger();

        public Dictionary<uint, byte[]> SrtpMasterKeys { get; } = new Dictionary<uint, byte[]>();

        /// <summary>
        /// When Config is set, this tests bit 0x100 of Extension.HttpsOptions, read from the global
        /// parameter instance. For example, 0x0101 gives true and 0x0001 gives false. Without
        /// Config it logs the gap and allows self-signed certificates.
        /// </summary>
        public bool AcceptSelfSignedCertificate
        {
            get
            {
                if (Config != null)
                {
                    int options = GlobalConfigurableParameters.GetInstance().GetInt("Extension.HttpsOptions");
                    const int allowSelfSignedCertificateFlag = 0x00000100;
                    return (options & allowSelfSignedCertificateFlag) != 0;
                }
                else
                {
                    GlobalLogger.LogToFile("Missing Configurable Parameters in AcceptSelfSignedCertificate");
                    return true;
                }
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return m_progressPercentage;
            }
            set
            {
                // Values are capped at 100 only; a negative value is stored as given. Every
                // assignment raises ProgressMade with the current step name.
                m_progressPercentage = value > 100 ? 100 : value;
                ProgressMade?.Invoke(this, m_progressStepName, m_progressPercentage);
            }
        }

        public string ProgressStepName
        {
            get
            {
                return m_progressStepName;
            }
            set
            {
                m_progressStepName = value;
                // Renaming a step also raises ProgressMade, reporting the unchanged percentage.
                ProgressMade?.Invoke(this, m_progressStepName, m_progressPercentage);
            }
        }

        public TestStatistics Statistics { get; } = new TestStatistics();

        /// <summary>
        /// Uses float division, so 3 finished tests out of 12 give 0.25 × 100 = 25 instead of
        /// truncating to 0.
        /// </summary>
        public int OverallProgress => (int)((float)Statistics.GetCurrentTestNumber() / GetNumberOfTests() * 100);

        /// <summary>
        /// The default of 25 gives four Progress calls to reach 100; SetProgress restores it and
        /// WaitAsync overrides it.
        /// </summary>
        public int ProgressStep { get; set; } = 25;

        public Guid TestSessionGuid { get; }

        public IImmutableConfigurableParameters Config { get; set; }

        public string UnitIp => m_unitConfig.IPAddress;

        public string LogPrefix => m_logPrefix;

        public X509Certificate2 EncryptionCertificate { get; private set; }

        public TestSessionLogger Logger { get; }

        public event TestDelegate TestStarted;
        public event ProgressMadeDelegate ProgressMade;
        public event TestDetailsDelegate TestDetailsUpdated;

        /// <summary>
        /// Invoked after each test is completed.
        /// </summary>
        public virtual event TestCompletedDelegate TestCompleted;

        public event PingStartedDelegate PingStarted;
        public event PingFailedDelegate PingFailed;
        public event PingEndedDelegate PingEnded;
        public event TestDelegate TestSuiteStarted;
        public event TestDelegate TestSuiteCompleted;
        public event TestDelegate TestSuiteFailedDelegate;
        public event EncryptionManager.EncryptionMasterKeyUpdateHandler EncryptionMasterKeyUpdated;
        public event EventHandler TestSessionStarted;
        public event EventHandler TestSessionEnded;

        public string UserInteractionMessage { get; set; }

        public bool ExecutionPaused { get; protected set; } = false;

        public EventWaitHandle ThreadPauseHandle => s_threadPauseHandle;

        public string OutputPath { get; }

        public string CertificationName { get; }

        public ExtensionWrapperBase ExtensionWrapper { get; }

        public TestCase CurrentTestCase { get; private set; }

        public bool AllowNetworkCapture { get; protected set; }

        /// <summary>
        /// Test result for the last test
        /// </summary>
        public AbsTestResult LastTestResult { get; private set; }



        public TestEngine()
        {
        }

        /// <summary>
        /// Order matters here. Config must be assigned before the HttpClient is built, because
        /// AcceptSelfSignedCertificate reads it. The client must exist before LogInformation copies
        /// its connection values, and LoadCertificate reads Config as well.
        /// </summary>
        public TestEngine(TestSessionConfiguration testSessionConfiguration, string testLogPath, string certificationName,
            HashSet<LogSupportedOutputType> outputTypes, ExtensionWrapperBase extensionWrapper)
        {
            TestSessionGuid = testSessionConfiguration.Guid;
            Config = testSessionConfiguration.ConfigurableParameters;
            m_testSuiteList = new List<TestSuite>();
            m_unitConfig = testSessionConfiguration.UnitConfig;
            m_logPrefix = testSessionConfiguration.LogPrefix;
            OutputPath = testLogPath;
            CertificationName = certificationName;
            ExtensionWrapper = extensionWrapper;

            SessionName = LoggerHelpers.GenerateSessionName(m_logPrefix, m_unitConfig.IPAddress, GlobalLogger.GetDateTime());

            m_httpClient = new HttpClient(m_unitConfig.IPAddress, m_unitConfig.HttpPort, m_unitConfig.UserName,
                m_unitConfig.Password, m_unitConfig.UseHttps, m_unitConfig.HttpsPort, AcceptSelfSignedCertificate);

            m_cancellationTokenSource = new CancellationTokenSource();

            // Without explicit output types, they are parsed from the GUCT.OutputTypes setting.
            if (outputTypes == null)
            {
                outputTypes =
                    LogSupportedOutputTypeHelpers.ExtractLogSupportedOutputTypesFromArgument(Config.GetString("GUCT.OutputTypes"));
            }

            // Unit connection details are taken from the constructed HttpClient, so the log shows
            // the values the client actually uses.
            var logInformation = new LogInformation
            {
                CertificationName = CertificationName,
                Version = Helpers.GetAssemblyFileVersion(),
                UnitInformation =
                {
                    LogPrefix = testSessionConfiguration.LogPrefix,
                    Ip = m_httpClient.IpAddress,
                    HttpPort = m_httpClient.HttpPort,
                    UseHttps = m_httpClient.UseHttps,
                    HttpsPort = m_httpClient.HttpsPort,
                    ProductType = testSessionConfiguration.UnitConfig.ProductType
                },
                LogDate = GlobalLogger.GetDateTime().ToLongDateString(),
                LogTime = GlobalLogger.GetDateTime().ToLongTimeString(),
                TestCoverage = testSessionConfiguration.TestCoverage
            };
            Logger = new TestSessionLogger(logInformation, testLogPath, m_logPrefix, UnitIp, Config.GetInt("GUCT.MaximumNumberOfRetriesPerTest"), outputTypes);

            // Encryption
            m_encryptionManager.EncryptionMasterKeyUpdated += OnEncryptionMasterKeyUpdated;
            LoadCertificate();
        }

        /// <summary>
        /// Runs once before the type is first used. Exceptions are logged instead of escaping,
        /// because an exception leaving a static constructor makes the type unusable for the rest
        /// of the process.
        /// </summary>
        static TestEngine()
        {
            try
            {
                CopyRequiredAssemblies();
            }
            catch (Exception e)
            {
                GlobalLogger.Log(e, null);
            }
        }

        /// <summary>
        /// Reads Assemblies.dep from the current directory and copies each listed path, skipping
        /// lines that start with //, from the parent directory into the current directory with
        /// overwrite. A missing list file does nothing, and a failed copy is skipped silently.
        /// </summary>
        public static void CopyRequiredAssemblies()
        {
            string openCvAssemblyDependenciesFile = "Assemblies.dep";
            if (!File.Exists(openCvAssemblyDependenciesFile))
                return;

            foreach (string assemblyToCopy in File.ReadAllLines(openCvAssemblyDependenciesFile).Where(i => !i.StartsWith("//")))
            {
                string source = Path.Combine("..", assemblyToCopy);
                string target = Path.Combine(Directory.GetCurrentDirectory(), assemblyToCopy);
                try
                {
                    File.Copy(source, target, true);
                }
                catch (Exception)
                {
                }
            }
        }

        public void AddTestSuite(TestSuite suite)
        {
            m_testSuiteList.Add(suite);
        }

        /// <summary>
        /// Sends the configured ping command until it succeeds or Retries reaches MaximumRetries.
        /// For example, with three retries and a dead unit there are three requests and three
        /// delays, then PingException is thrown. Only HttpClientException counts as a retry; other
        /// exceptions propagate before PingEnded fires.
        /// </summary>
        public async Task PingCamera()
        {
            string pingCommand = Config.GetString("General.PingCommand");
            int maxRetries = Config.GetInt("General.PingRetries");
            int pingRetryDelay = Config.GetInt("General.PingRetryDelay");

            PingStatistics stats = new PingStatistics(pingCommand, maxRetries, pingRetryDelay);
            PingStarted?.Invoke(this, stats);

            try
            {
                while (stats.Status != PingStatus.OK && stats.Retries < stats.MaximumRetries)
                {
                    try
                    {
                        // Checked before each attempt so that an abort stops further requests; the
                        // resulting OperationCanceledException is caught outside the loop.
                        m_cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        await m_httpClient.SendGetRequest(stats.CgiCommand, "");
                        stats.Status = PingStatus.OK;
                    }
                    catch (HttpClientException e)
                    {
                        stats.Retries++;
                        stats.AddError(e.Details);
                        PingFailed?.Invoke(this, stats, e);
                        // The delay uses the same token, so an abort during the wait also ends the
                        // loop as ABORTED.
                        await Task.Delay(pingRetryDelay, m_cancellationTokenSource.Token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                stats.Status = PingStatus.ABORTED;
            }

            PingEnded?.Invoke(this, stats);

            // The statistics are stored before the exception is thrown, so callers can still read
            // the outcome of a failed ping.
            Statistics.PingStats = stats;

            if (stats.Status != PingStatus.OK)
            {
                throw new PingException(stats);
            }
        }

        /// <summary>
        /// Executes the suites in list order. Any exception stops the remaining suites but still
        /// lets the session end. EndSession and TestSessionEnded are attempted even after a
        /// failure, with a placeholder text when no firmware version was reported.
        /// </summary>
        public async Task Run()
        {
            try
            {
                TestSessionStarted?.Invoke(this, null);
                foreach (TestSuite suite in m_testSuiteList)
                {
                    // The engine's handler is attached before the logger's, so TestStarted fires
                    // before the logger sees the same event.
                    suite.TestSuiteEvent += OnTestSuiteEvent;
                    suite.TestEvent += OnTestEvent;
                    suite.TestEvent += Logger.OnTestEvent;

                    try
                    {
                        // Once Abort is called, later suites are skipped but still pass through
                        // the cleanup below.
                        if (!m_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            await suite.Execute(m_cancellationTokenSource.Token);
                        }
                    }
                    finally
                    {
                        // The last suite reporting a non-empty version determines the version
                        // written at session end.
                        if (!string.IsNullOrEmpty(suite.CameraFirmwareVersion))
                        {
                            m_unitConfig.FirmwareVersion = suite.CameraFirmwareVersion;
                        }

                        suite.TestSuiteEvent -= OnTestSuiteEvent;
                        suite.TestEvent -= OnTestEvent;
                        suite.TestEvent -= Logger.OnTestEvent;

                        // Only IOException is handled for each trace; any other exception from
                        // File.Delete leaves the suite loop through the outer catch.
                        foreach (string trace in suite.TracesToDelete)
                        {
                            try
                            {
                                File.Delete(trace);
                            }
                            catch (IOException)
                            {
                                GlobalLogger.Log($"Network Trace: {trace} was in use and could not be deleted.", "Lantedor Unit Certification Tool - Error", false, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalLogger.Log(e, null);
            }
            try
            {
                Logger.EndSession(Statistics, string.IsNullOrEmpty(m_unitConfig.FirmwareVersion) ? "The unit did not report a firmware version." : m_unitConfig.FirmwareVersion);
                TestSessionEnded?.Invoke(this, null);
            }
            catch (Exception e)
            {
                GlobalLogger.Log(e);
            }
        }

        /// <summary>
        /// The buffers are copied into the result and then cleared so the next test starts empty.
        /// Statistics are updated before TestCompleted fires, so handlers see counts that include
        /// this result.
        /// </summary>
        public void ProcessTestResults(AbsTestResult result, CancellationToken cancellationToken)
        {
            result.Details += m_testDetails.ToString();
            result.TelnetTrace = m_telnetTraces.ToString();
            m_testDetails.Clear();
            m_telnetTraces.Clear();
            m_testResults.Add(result);
            LastTestResult = result;
            UpdateStatistics(result);
            
            TestCompleted?.Invoke(this, result);
        }

        public UnitConfig GetUnitConfig()
        {
            return m_unitConfig;
        }

        public int GetNumberOfTests()
        {
            // Zero when no suites are added; OverallProgress divides by this value.
            return m_testSuiteList.Sum(suite => suite.GetNumberOfTests());
        }

        public HttpClient GetHttpClient()
        {
            return m_httpClient;
        }

        /// <summary>
        /// Copies the buffers without clearing them, so repeated calls show the growing text of the
        /// running test. It does nothing when no test case is current.
        /// </summary>
        public void UpdateTestCaseDetails()
        {
            if (CurrentTestCase != null)
            {
                CurrentTestCase.Details = m_testDetails.ToString();
                CurrentTestCase.TelnetTrace = m_telnetTraces.ToString();
                TestDetailsUpdated?.Invoke(this);
            }
        }

        public void UpdateCurrentTestCase(TestCase testCase)
        {
            CurrentTestCase = testCase;
        }

        /// <summary>
        /// Writes the fields directly, bypassing the property setters, so only one ProgressMade
        /// event fires. Unlike ProgressPercentage, the percentage is not capped here.
        /// </summary>
        public void SetProgress(string name, int percentage = 0)
        {
            m_progressPercentage = percentage;
            m_progressStepName = name;
            ProgressStep = 25;
            ProgressMade?.Invoke(this, m_progressStepName, m_progressPercentage);
        }

        public void Progress()
        {
            // Goes through the property so the cap at 100 and the event apply. With the default
            // step of 25, calls give 25, 50, 75, 100, and a fifth call stays at 100.
            ProgressPercentage = ProgressPercentage + ProgressStep;
        }

        public async Task WaitAsync(CancellationToken cancellationToken, int nWaitSeconds, string message)
        {
            SetProgress(message + " for " + nWaitSeconds + " seconds", 0);
            // The step is the integer share of 100 per second, at least 1. Thirty seconds give a
            // step of 3, so the bar ends at 90. Two hundred seconds give a step of 1, which
            // reaches 100 after 100 seconds and stays there.
            ProgressStep = Math.Max(100 / Math.Max(nWaitSeconds, 1), 1);

            for (int i = 0; i != nWaitSeconds; ++i)
            {
                await Task.Delay(1000, cancellationToken);
                // Covers cancellation that arrives just as a delay completes, before progress is
                // reported.
                cancellationToken.ThrowIfCancellationRequested();
                Progress();
            }
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of the given type does not match.
        /// </summary>
        public bool ContainsSuiteType(Type type)
        {
            return m_testSuiteList.Any(suite => suite.GetType() == type);
        }

        /// <summary>
        /// Returns the first suite whose exact type matches and throws when none does.
        /// </summary>
        public TestSuite GetTestSuite(Type type)
        {
            foreach(TestSuite item in m_testSuiteList)
            {
                if(item.GetType() == type)
                {
                    return item;
                }
            }
            throw new Exception($"Could not find a test suite of type {type}.");
        }

        /// <summary>
        /// Returns the live list, so callers' changes affect which suites Run executes.
        /// </summary>
        public List<TestSuite> GetTestSuites()
        {
            return m_testSuiteList;
        }

        /// <summary>
        /// Run iterates the list in order, so sorting here sets suite execution order; the tests
        /// inside each suite are then ordered as well.
        /// </summary>
        public void OrderTestSuites()
        {
            m_testSuiteList.Sort(new TestSuiteOrderComparer());
            foreach(TestSuite suite in m_testSuiteList)
            {
                suite.OrderTests();
            }
        }

        /// <summary>
        /// Register the given encoder for the encryption master key rotation.
        /// </summary>
        /// <param name="encoder">Encoder to register.</param>
        /// <param name="stream">Stream to register.</param>
        public void RegisterEncoderForEncryptionKeyRotation(Guid encoder, Guid stream)
        {
            // The rotation delay is read from configuration on each registration. The current
            // EncryptionCertificate is passed along and may be null when none was found.
            uint srtpKeyRotationDelay = (uint)Config.GetInt("Streaming.SrtpKeyRotationDelay");
            m_encryptionManager.RegisterEntities(encoder, new List<Guid> { stream }, srtpKeyRotationDelay, EncryptionCertificate);
        }

        /// <summary>
        /// Unregister the encoders from the encryption master key rotation.
        /// </summary>
        /// <param name="encoders">Encoders to unregister.</param>
        public void UnregisterEncodersForEncryptionKeyRotation(List<Guid> encoders)
        {
            m_encryptionManager.UnregisterEntities(encoders);
        }

        /// <summary>
        /// Get the last encryption master key generated for the given stream.
        /// </summary>
        /// <param name="stream">The stream id.</param>
        /// <param name="encryptedWithCertificate">Key is encrypted with user's certificate.</param>
        /// <returns>The last encryption key which has been generated, or null.</returns>
        public GuctSrtpKey GetEncryptionMasterKey(Guid stream, bool encryptedWithCertificate)
        {
            // key stays null when no update has been cached for this Guid, and null is returned.
            m_srtpMasterKeys.TryGetValue(stream, out GuctSrtpKey key);

            if (encryptedWithCertificate && key != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();
                // Errors are collected in the builder rather than thrown; they are logged as a
                // warning, and a key built from the returned value is still produced.
                var encryptedKey = EncryptionManager.EncryptKeyWithCertificate(key.Key, EncryptionCertificate, exceptionMessage);

                if (exceptionMessage.Length > 0)
                {
                    Logger.LogWarning(exceptionMessage.ToString(), 0);
                }
                // A new key object keeps the original MKI; the cached plain key is not replaced.
                key = new GuctSrtpKey(encryptedKey, key.Mki);
            }

            return key;
        }

        /// <summary>
        /// Abort the current test run
        /// </summary>
        public void Abort()
        {
            m_cancellationTokenSource.Cancel();
        }

        private void OnTestSuiteEvent(object testSuite, TestSuiteEventInfo eventInfo)
        {
            switch (eventInfo.EventType)
            {
                case TestSuiteEventType.EvtCreate:
                    TestSuiteStarted?.Invoke(this, eventInfo.Info);
                    break;

                case TestSuiteEventType.EvtEndTestSuite:
                    TestSuiteCompleted?.Invoke(this, eventInfo.Info);
                    break;

                case TestSuiteEventType.EvtSetupFail:
                case TestSuiteEventType.EvtTestsStopped:
                    // Failure events pass the suite itself as sender, unlike the other suite
                    // events, which pass the engine.
                    TestSuiteFailedDelegate?.Invoke(testSuite, eventInfo.Info);
                    break;
            }
        }

        /// <summary>
        /// Test suite delegate event on test method
        /// </summary>
        /// <param name="eventInfo">Event information</param>
        private void OnTestEvent(TestEventInfo eventInfo)
        {
            switch (eventInfo.EventType)
            {
                case TestEventType.EvtTestStarted:
                    TestStarted?.Invoke(this, eventInfo.Details);
                    break;
            }
        }

        /// <summary>
        /// Update test statistics
        /// </summary>
        /// <param name="result">Test result</param>
        private void UpdateStatistics(AbsTestResult result)
        {
            // Statuses not listed here leave the statistics unchanged.
            switch (result.Status)
            {
                case ResultStatus.Success:
                    Statistics.IncrementTestsPassed();
                    break;
                case ResultStatus.SuccessWithWarnings:
                    Statistics.IncrementTestsPassedWithWarnings(result.SuiteName, result.Name);
                    break;
                case ResultStatus.SuccessWithRetries:
                    Statistics.IncrementTestsPassedWithRetries(result.SuiteName, result.Name);
                    break;
                case ResultStatus.NotSupported:
                    Statistics.IncrementTestsNotSupported();
                    break;
                case ResultStatus.Failure:
                    Statistics.IncrementTestsFailed(result.SuiteName, result.Name);
                    break;
                case ResultStatus.Cancelled:
                    Statistics.IncrementTestsStopped();
                    break;
            }
        }

        /// <summary>
        /// First looks up the certificate by the configured thumbprint. Otherwise it takes the
        /// first time-valid certificate in the local machine's personal store that the certificate
        /// source also recognizes. EncryptionCertificate stays null when neither search finds one.
        /// </summary>
        private void LoadCertificate()
        {
            EncryptionCertificate = null;

            // Load the certificate specified by the configuration
            string certThumbprint = Config.GetString("General.EncryptionCertificateThumbprint");
            // Both lookups go through this source, so a certificate counts only if it also knows
            // the thumbprint.
            var certificationSource = new CertificateSource(SingletonHideout.Instance.SecureMemoryAllocator);
            if (!string.IsNullOrEmpty(certThumbprint))
            {
                EncryptionCertificate = certificationSource.GetCertificateMatchingThumbprint(certThumbprint)?.RealCertificate;
                if (EncryptionCertificate == null)
                {
                    GlobalLogger.LogToFile($"Certificat with thumbprint {certThumbprint} cannot be found. GUCT will use a default installed certificate");
                }
            }

            // Load any valid certificate if none has been specified
            if (EncryptionCertificate == null)
            {
                using (X509Store certStore = new X509Store(StoreLocation.LocalMachine))
                {
                    certStore.Open(OpenFlags.ReadOnly);

                    // Passing true as the last argument returns only certificates that pass
                    // validation, in addition to being inside their validity period.
                    foreach (var x509Certificate2 in certStore.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true))
                    {
                        if (certificationSource.GetCertificateMatchingThumbprint(x509Certificate2.Thumbprint) != null)
                        {
                            EncryptionCertificate = x509Certificate2;
                            break;
                        }
                    }
                }
            }

            if (EncryptionCertificate == null)
            {
                GlobalLogger.LogToFile("No user certificate");
            }
        }

        /// <summary>
        /// Event for receiving the new encryption master key from encoder.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="encoder">The encoder.</param>
        /// <param name="key">The key value (SRTP-Master key + salt, size 30 bytes).</param>
        private void OnEncryptionMasterKeyUpdated(object sender, Guid encoder, GuctSrtpKey key)
        {
            // Stored before being forwarded, so a handler calling GetEncryptionMasterKey already
            // sees the new key; the original sender is passed on.
            m_srtpMasterKeys[encoder] = key;
            EncryptionMasterKeyUpdated?.Invoke(sender, encoder, key);
        }
    }
}
