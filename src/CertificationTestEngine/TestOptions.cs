using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Logging;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// The test options to use for this session.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class TestOptions
    {
        /// <summary>
        /// Save and LoadOptionsFile both use this file name and folder, so changing either leaves
        /// options already saved by users unread.
        /// </summary>
        private const string TestOptionsFileName = "TestOptions.opt";
        private static readonly string TestOptionsLocation = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lantedor_inc");

        /// <summary>
        /// Loaded instance of the test options.
        /// </summary>
        private static TestOptions m_instance;

        /// <summary>
        /// Gets or sets the test log location.
        /// </summary>
        /// <value>
        /// The location to save the test logs.
        /// </value>
        public string TestLogSaveLocation { get; set; }

        /// <summary>
        /// This is read once at load and copied into GlobalLogger, so changing it later does not
        /// change the logger.
        /// </summary>
        public bool LogFormatDateTimeUTC { get; set; }

        /// <summary>
        /// Gets or sets the test certification options.
        /// </summary>
        /// <value>
        /// The location to save the certification files.
        /// </value>
        public string TestCertificationSaveLocation { get; set; }

        /// <summary>
        /// Gets or sets the network traces options.
        /// </summary>
        /// <value>
        /// The location to save the network log.
        /// </value>
        public string NetworkTracesSaveLocation { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether to capture network traces.
        /// </summary>
        public bool CaptureNetworkTraces { get; set; }

        /// <summary>
        /// Gets or sets value indicating which network we are currently
        /// capturing traces for.
        /// </summary>
        public string CaptureNetworkInterfaceName { get; set; }

        /// <summary>
        /// Indicates whether discovery should consider the subscription assigned to the device as successful if an Onvif event that is not ONVIF Profile S
        /// is received. Otherwise, a result of INFO is used.
        /// </summary>
        public bool OnvifLogUnknownEvents { get; set; }

        /// <summary>
        /// Gets the network interface names visible on this computer.
        /// </summary>
        /// <value>
        /// The interface names.
        /// </value>
        [XmlIgnore]
        public Dictionary<string, string> InterfaceNames { get; private set; }

        private TestOptions()
        {
        }

        /// <summary>
        /// Gets the test options instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        [XmlIgnore]
        public static TestOptions Instance => m_instance ?? Load();

        /// <summary>
        /// Save the test options to file.
        /// </summary>
        public void Save()
        {
            // StreamWriter does not create missing folders, so the folder must exist before the
            // file is opened.
            if (!Directory.Exists(TestOptionsLocation))
            {
                Directory.CreateDirectory(TestOptionsLocation);
            }

            var serializer = new XmlSerializer(typeof(TestOptions));

            // StreamWriter overwrites any existing file. InterfaceNames is marked XmlIgnore and is
            // never written.
            using (TextWriter writer = new StreamWriter(Path.Combine(TestOptionsLocation, TestOptionsFileName)))
            {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Loads the test options from file.
        /// </summary>
        private static TestOptions Load()
        {
            string desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GUCT");

            // Defaults are used both when no file exists and when it cannot be read. A corrupt
            // file is not reported and is only replaced at the next Save.
            if (!LoadOptionsFile())
            {
                // Default options
                m_instance = new TestOptions
                {
                    CaptureNetworkTraces = false,
                    NetworkTracesSaveLocation = Path.Combine(desktopPath, "traces"),
                    TestLogSaveLocation = Path.Combine(desktopPath, "logs"),
                    TestCertificationSaveLocation = Path.Combine(desktopPath, "Certification"),
                    CaptureNetworkInterfaceName = ""
                };
            }

            // This must run after m_instance is set on either path. The two calls below also
            // dereference m_instance.
            GlobalLogger.UseLogFormatDateTimeUTC = m_instance.LogFormatDateTimeUTC;

            // This may replace unusable paths with fallbacks in memory only. They persist only if
            // Save is called.
            CreateOutputDirectories();

            LoadNetworkSettings();

            return m_instance;
        }

        /// <summary>
        /// Load test options from <see cref="TestOptionsFileName"/>
        /// </summary>
        /// <returns>True if we have successfully loaded an option file, false otherwise.</returns>
        private static bool LoadOptionsFile()
        {
            bool success = true;
            // We test if the .opt already exists in the user's space
            if (!File.Exists(Path.Combine(TestOptionsLocation, TestOptionsFileName)))
            {
                return false;
            }

            // We try to load the options from there
            try
            {
                var serializer = new XmlSerializer(typeof(TestOptions));

                using (TextReader reader = new StreamReader(Path.Combine(TestOptionsLocation, TestOptionsFileName)))
                {
                    // A file that deserializes but lacks an element leaves that property at its
                    // CLR default. A null TestLogSaveLocation, for example, makes CreateDirectory
                    // throw, and the fallback is used.
                    m_instance = (TestOptions)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // The options are corrupted somehow...
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Initializes the network settings.
        /// </summary>
        private static void LoadNetworkSettings()
        {
            try
            {
                // Result blocks until the interfaces are enumerated. A failure surfaces as
                // AggregateException and reaches the catch below with InterfaceNames still
                // unassigned.
                m_instance.InterfaceNames = Task.Run(NetworkTraceRecorder.AvailableNetworkInterfaces).Result;
                if (m_instance?.InterfaceNames?.Any() == true)
                {
                    // Only an empty name is replaced. A saved name is kept as is and is not
                    // checked against InterfaceNames.
                    if (string.IsNullOrEmpty(m_instance.CaptureNetworkInterfaceName))
                    {
                        m_instance.CaptureNetworkInterfaceName = NetworkTraceRecorder.OperationalInterfacePcapName;
                    }

                    GlobalLogger.LogToFile("INFO: Selected network interface name for capture : " + m_instance.CaptureNetworkInterfaceName);
                }
                else
                {
                    // With no interfaces, capture is switched off in memory, overriding a saved
                    // true.
                    m_instance.CaptureNetworkTraces = false;
                }
            }
            catch (Exception ex)
            {
                m_instance.CaptureNetworkTraces = false;
                // Only the stack trace reaches the log file, not the exception message.
                GlobalLogger.LogToFile(ex.StackTrace);
            }

            // This is reached after both the empty and the exception paths, so the user is told in
            // either case.
            if (m_instance.InterfaceNames == null || !m_instance.InterfaceNames.Any())
            {
                GlobalLogger.Log(
                    "FAILURE: Could not detect network interfaces for network traces capture. " +
                    "This may happen if you have dumpcap.exe processes that haven't been terminated correctly. " +
                    "If it's the case, please close them then restart the GUCT.",
                    "Lantedor Unit Certification Tool - Error");
            }
        }

        /// <summary>
        /// Each folder is tried separately, so a failure on one does not skip the other. The
        /// fallback folders are not created here.
        /// </summary>
        private static void CreateOutputDirectories()
        {
            try
            {
                Directory.CreateDirectory(m_instance.TestLogSaveLocation);
            }
            catch (Exception e)
            {
                string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
                                        Path.GetTempPath();
                m_instance.TestLogSaveLocation = executablePath;
                GlobalLogger.Log(e, $"Failed to create directory '{m_instance.TestLogSaveLocation}'. The test log will be saved in the installation folder of the application.", "Failed to create directory");
            }

            try
            {
                Directory.CreateDirectory(m_instance.TestCertificationSaveLocation);
            }
            catch (Exception e)
            {
                string executablePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
                                        Path.GetTempPath();
                // Certification files fall back to a Certification subfolder rather than the
                // folder itself.
                m_instance.TestCertificationSaveLocation = Path.Combine(executablePath, "Certification");
                GlobalLogger.Log(e, $"Failed to create directory '{m_instance.TestCertificationSaveLocation}'. The test log will be saved in the installation folder of the application.", "Failed to create directory");
            }
        }
    }
}
