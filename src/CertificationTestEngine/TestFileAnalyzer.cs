using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Lantedor.UnitCertificationTool.CertificationTestEngine.Sections;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.IO;
using Lantedor.UnitCertificationTool.Utils.Logging;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>
	/// Structural object representing a Test Results file
	/// </summary>
	public class TestFileAnalyzer
	{
		/// <summary>
		/// File path
		/// </summary>
		private string m_filePath;
		/// <summary>
		/// File Name
		/// </summary>
		private string m_fileName;
		/// <summary>
		/// Console Logs Header
		/// </summary>
		private TestLogHeader m_testLogHeader;
		/// <summary>
		/// Console logs Summary
		/// </summary>
		private TestLogSummary m_testLogSummary;
		/// <summary>
		/// Console logs Test suites
		/// </summary>
		private readonly List<TestLogSuite> m_testLogSuites;

		/// <summary>
		/// File path
		/// </summary>
		public string FilePath { get => m_filePath; }

		/// <summary>
		/// File name
		/// </summary>
		public string FileName { get => m_fileName; }

		/// <summary>
		/// Header
		/// </summary>
		public TestLogHeader Header { get => m_testLogHeader; }

		/// <summary>
		/// Summary
		/// </summary>
		public TestLogSummary Summary { get => m_testLogSummary; }

		/// <summary>
		/// Test Suites
		/// </summary>
		public IList<TestLogSuite> Suites { get => m_testLogSuites.AsReadOnly(); }

		/// <summary>
		/// Constructor
		/// </summary>
		public TestFileAnalyzer()
		{
			m_testLogSuites = new List<TestLogSuite>();
		}

		/// <summary>
		/// Build the analysis
		/// </summary>
		public void Build(string filePath)
		{
			// Validate file existance
			if (!File.Exists(filePath))
			{
				// Checked before any field is set, so a missing file leaves the analyzer
				// unchanged.
				throw new FileNotFoundException("File not found: " + filePath, filePath);
			}

			// File handling
			m_filePath = filePath;
			m_fileName = Path.GetFileName(filePath);

			string textContent;
			// The suffix match is case-sensitive, so a file ending in ".GZ" is read as plain text.
			if (filePath.EndsWith(".gz") == true)
			{
				// Because gz format types are automatically untar-ed by some older browsers, gzip supports
				// uncompressing truncated files by simply ignoring the file size information in the gzip
				// header, thus returning the original file. The problem is that the processing will encounter
				// EOF before the end of the file which is usually ended by a line delimiter and thus will
				// throw an exception for not being able to find it.
				using var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				using var gZipStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress);
				// The decompressed bytes are decoded as UTF-8 with no byte-order-mark detection.
				textContent = System.Text.Encoding.UTF8.GetString(gZipStream.ReadAllBytes());
			}
			else
			{
				textContent = File.ReadAllText(filePath);
			}

			// The file is validated before any parsing, so a changed file never yields a partial
			// header, summary or suite list.
			ValidateFile(textContent);

			m_testLogHeader = new TestLogHeader(textContent);
			m_testLogSummary = new TestLogSummary(textContent);

			// Then extract the test suites
			ExtractTestSuites(textContent);
		}

		/// <summary>
		/// Returns the difference between this file analyzer and the otherAnalyzer
		/// </summary>
		public List<Difference> GetDifferences(TestFileAnalyzer otherAnalyzer)
		{
			// Assure that we are comparing the same 2 files
			if (!Header.Equals(otherAnalyzer.Header))
			{
				throw new Exception("Cannot compare these log files, the devices are different.");
			}

			var differences = new List<Difference>();

			// Checks the header difference
			differences.AddRange(Header.GetDifferences(otherAnalyzer.Header));

			// Checks the added test suites
			var addedSuites = otherAnalyzer.Suites.Where((suite) => !Suites.Any(suite.Equals)).ToList();

			// Checks the removed test suites
			var removedSuites = Suites.Where((suite) => !otherAnalyzer.Suites.Any(suite.Equals)).ToList();

			differences.AddRange(addedSuites.Select((test) => new Difference(previous: null, test)));
			differences.AddRange(removedSuites.Select((test) => new Difference(test, latest: null)));

			foreach (var suite in otherAnalyzer.Suites)
			{
				if (!removedSuites.Contains(suite) && !addedSuites.Contains(suite))
				{
					// A suite exists in the resulting log and the same suite exists in the other log
					// Check for test case differences (i.e. the "content" between suites).
					differences.AddRange(Suites.First((s) => s.Equals(suite)).GetDifferences(suite));
				}
			}

			return differences;
		}

		/// <summary>
		/// Extract the test suites
		/// </summary>
		private void ExtractTestSuites(string fileText)
		{
			// The split consumes the " Test Suite" token, so each suite text starts with the rest
			// of its header line.
			List<string> testSuites = fileText.Split(new[] { LoggerHelpers.TestSuiteSeparator + Environment.NewLine + " Test Suite" }, StringSplitOptions.RemoveEmptyEntries).ToList(); // StartsWith completes first " Test Suite"
			// The first piece is the file header and is skipped. For example, three suites give
			// four pieces, and pieces 1 to 3 become suites.
			foreach (string suiteText in testSuites.GetRange(1, testSuites.Count - 1)) // Skip file header text using different line endings
			{
				m_testLogSuites.Add(new TestLogSuite(suiteText));
			}
		}

		private void ValidateFile(string fileText)
		{
			// The first line holds the validation code. A limit of 2 keeps the rest of the file
			// whole. The file must contain a newline after the code, or parts[1] throws.
			var parts = fileText.Split(new string[] { Environment.NewLine }, 2, StringSplitOptions.None);
			var hashCodeInFile = 0;
			if (int.TryParse(parts[0], out hashCodeInFile) == false)
			{
				throw new Exception("Cannot build TestFileAnalyzer. The validation code is missing.");
			}

			var remainingContent = parts[1];

			// The hash of everything after the first line must equal the stored number, so editing
			// any character after the code line fails validation.
			if (remainingContent.GetHashCode() != hashCodeInFile)
			{
				throw new Exception("Cannot build TestFileAnalyzer. The file was changed since it's creation.");
			}
		}
	}
}
