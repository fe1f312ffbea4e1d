/*
 * Wraps the suite setup and each test case in a network capture written to a pcap file.
 * BeforeSetupAsync and BeforeTestAsync start a capture, and AfterSetupAsync and AfterTestAsync
 * stop it. A single recorder field carries the capture from start to stop, so the calls must
 * alternate. Before a test, its required configurable parameters are checked, and any that are
 * missing fail the test before capturing begins. When the capture option is off, starting and
 * stopping do nothing.
 */
#nullable enable

using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Configurable.CustomTypes;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using ThreadTask = System.Threading.Tasks.Task;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
  /// <summary> Base class for Test Suite </summary>
  public abstract class CameraTestSuite : TestSuite
  {
    /// <summary>Recorder of the network trace currently captured</summary>
    private NetworkTraceRecorder? m_networkTraceRecorder;

    /// <summary>Constructor</summary>
    protected CameraTestSuite(TestEngine engine) : base(engine)
    {
    }

    /// <summary>Starts the network capture of the setup</summary>
    public override async ThreadTask BeforeSetupAsync(CancellationToken cancellationToken)
    {
      // "<ip>" is a placeholder that StartNetworkCaptureAsync replaces with the unit's IP address.
      await StartNetworkCaptureAsync("host <ip>", "Setup", cancellationToken);
    }

    /// <summary>Validates the required parameters and starts the network capture of the test</summary>
    protected override async ThreadTask BeforeTestAsync(TestDescription testDescription, CancellationToken cancellationToken)
    {
      // The TestCaseException is thrown before StartNetworkCaptureAsync, so no recorder is created
      // for a test missing parameters.
      if (EnumerableExtras.Any(testDescription.RequiredConfigurableParameters))
      {
        List<string> missingParameters = Helpers.CheckRequiredConfigurableParameters(testDescription.RequiredConfigurableParameters.ToList(), m_engine.Config);
        if (missingParameters.Any())
        {
          string details = Helpers.BuildMissingConfigurableParameterStringForDiagnostics(missingParameters);
          throw new TestCaseException(ResultStatus.Failure, details);
        }
      }

      await StartNetworkCaptureAsync(testDescription.Filter, testDescription.Name, cancellationToken);
    }

    /// <summary>Removes the characters that are invalid in a file name</summary>
    protected string CleanTestSuiteName(string testSuiteName)
    {
      // Each invalid character is removed in turn, so "Video/Audio: Suite" becomes "VideoAudio
      // Suite".
      return new[] { "<", ">", ":", "\"", "/", "\\", "|", "?", "*" }
        .Aggregate(testSuiteName, (current, invalidCharacter) => current.Replace(invalidCharacter, ""));
    }

    /// <summary>Stops the network capture of the test</summary>
    protected override async ThreadTask AfterTestAsync(TestDescription testDescription, AbsTestResult testResult, CancellationToken cancellationToken)
    {
      await StopNetworkCaptureAsync(cancellationToken, testResult);
    }

    /// <summary>Stops the network capture of the setup</summary>
    public override async ThreadTask AfterSetupAsync(CancellationToken cancellationToken)
    {
      await StopNetworkCaptureAsync(cancellationToken, null);
    }

    /// <summary>Implement the test setup</summary>
    public override async ThreadTask SetupAsync(CancellationToken cancellationToken)
    {
      await ThreadTask.Yield();
    }

    /// <summary>Implement the test teardown</summary>
    public override async ThreadTask TearDownAsync()
    {
      await ThreadTask.Yield();
    }

    /// <summary>Starts capturing the network traffic into a pcap file</summary>
    protected async ThreadTask StartNetworkCaptureAsync(string filter, string testName, CancellationToken cancellationToken)
    {
      if (!TestOptions.Instance.CaptureNetworkTraces)
      {
        return;
      }

      await ThreadTask.Yield();

      string multicastRange = m_engine.Config.GetIPv4Block("Streaming.MulticastRange").Value;
      if (!string.IsNullOrEmpty(multicastRange))
      {
        filter = "(" + filter + ") or net " + multicastRange;
      }
      filter = filter.Replace("<ip>", m_engine.GetUnitConfig().IPAddress);

      // Traces are grouped in one folder per session.
      string traceDirectory = Path.Combine(TestOptions.Instance.NetworkTracesSaveLocation, m_engine.SessionName);
      Directory.CreateDirectory(traceDirectory);

      string tracePath;
      int index = 0;
      do
      {
        string suiteName = CleanTestSuiteName(GetTestSuiteNameAttribute());
        testName = CleanTestSuiteName(testName);
        // For example, suite "Basic Connectivity Suite" with test "Validate Connectivity" gives
        // "BasicConnectivity_Validate Connectivity.pcap". If that file exists, the loop tries "
        // (1)", then " (2)", and so on until a free name is found.
        tracePath = Path.Combine(traceDirectory, suiteName.Replace(" ", "").Replace("Suite", "") + "_" + testName + (index > 0 ? " (" + index + ")" : "") + ".pcap");
        index++;
        // Cancellation is checked on every attempt, so the name search stops if the run is
        // cancelled.
        cancellationToken.ThrowIfCancellationRequested();
      } while (File.Exists(tracePath));

      m_networkTraceRecorder = new NetworkTraceRecorder(tracePath);
      m_networkTraceRecorder.Start(TestOptions.Instance.CaptureNetworkInterfaceName, filter, cancellationToken);
    }

    /// <summary>Stops capturing the network traffic, deleting the trace of a successful test unless configured otherwise</summary>
    protected async ThreadTask StopNetworkCaptureAsync(CancellationToken cancellationToken, AbsTestResult? result = null)
    {
      if (!TestOptions.Instance.CaptureNetworkTraces)
      {
        return;
      }

      await ThreadTask.Yield();

      // The path is read before the recorder is disposed and cleared, so the file can still be
      // deleted below.
      string? tracePath = m_networkTraceRecorder?.OutputFilePath;
      if (m_networkTraceRecorder != null)
      {
        m_networkTraceRecorder.Stop();
        m_networkTraceRecorder.Dispose();
        m_networkTraceRecorder = null;
      }

      int retryCount = 0;
      // A trace is deleted only when all three hold: there is a result, its status is plain
      // Success, and SaveTracesOnSuccess is off. Setup passes a null result, so setup traces are
      // always kept. Warnings and retries also keep their trace.
      if (result != null && result.Status == ResultStatus.Success && !m_engine.Config.GetBoolean("GUCT.SaveTracesOnSuccess"))
      {
        do
        {
          try
          {
            if (tracePath != null)
            {
              // The counter advances before each delete, so at most four attempts are made. After
              // an IOException the code waits one second before retrying. Other exceptions
              // propagate.
              retryCount++;
              File.Delete(tracePath);
            }
          }
          catch (IOException)
          {
            await ThreadTask.Delay(1000, cancellationToken);
          }
        } while (File.Exists(tracePath) && retryCount < 4);

        // A file that still cannot be deleted is queued in TracesToDelete.
        if (File.Exists(tracePath))
        {
          TracesToDelete.Add(tracePath);
        }
      }
    }
  }
}
