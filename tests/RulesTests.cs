/*
 * Checks engine rules that do not depend on the unit's answers: how composite results fold
 * intermediate statuses, how suites and their tests are ordered from their attributes, how a
 * test's visibility follows its suite's supported and unsupported lists, how TestDescription
 * clones and compares, and which message and status GetErrorMessage gives each kind of exception.
 * RulesCompositeSuite is run by the engine, while the other Rules suites are only added, ordered
 * or read for their attributes. S aliases ResultStatus to keep status sequences short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils.Logging;
using Xunit;
using S = Lantedor.UnitCertificationTool.Utils.ResultStatus;

namespace Lantedor.UnitCertificationTool.Tests
{
    // Builds composite results while the engine runs it, keeping the status after each step.
    [TestSuiteDescription(Name = "Composite")]
    public class RulesCompositeSuite : CameraTestSuite
    {
        /// <summary>
        /// One array per test in run order, holding the composite's status after each intermediate
        /// result.
        /// </summary>
        public readonly List<S[]> Steps = new List<S[]>();

        public RulesCompositeSuite(TestEngine engine) : base(engine)
        {
        }

        /// <summary>
        /// Records the status after each step, then hands the composite back as an already
        /// completed task for the engine to await.
        /// </summary>
        private Task<AbsTestResult> Add(CompositeTestResult result, params S[] steps)
        {
            Steps.Add(steps.Select(s => result.AddIntermediateResult(s).Status).ToArray());
            return Task.FromResult<AbsTestResult>(result);
        }

        [TestDescription(Name = "Worst")]
        public Task<AbsTestResult> Worst(CancellationToken token) => Add(BuildCompositeTestResult(), S.Success, S.SuccessWithRetries, S.SuccessWithWarnings, S.Cancelled, S.Failure, S.Success);

        [TestDescription(Name = "NotSupported")]
        public Task<AbsTestResult> NotSupported(CancellationToken token) => Add(BuildCompositeTestResult(), S.NotSupported, S.Success, S.NotSupported, S.Failure, S.NotSupported);

        [TestDescription(Name = "AllFailures")]
        public Task<AbsTestResult> AllFailures(CancellationToken token) => Add(BuildCompositeTestResultWithAtLeastOneSuccess(), S.Failure, S.Failure);

        [TestDescription(Name = "Mixed")]
        public Task<AbsTestResult> Mixed(CancellationToken token) => Add(BuildCompositeTestResultWithAtLeastOneSuccess(), S.Success, S.SuccessWithRetries, S.Failure, S.Failure);

        [TestDescription(Name = "FailureCancelled")]
        public Task<AbsTestResult> FailureCancelled(CancellationToken token) => Add(BuildCompositeTestResultWithAtLeastOneSuccess(), S.Failure, S.Cancelled, S.Success);
    }

    /// <summary>
    /// Test 3 sits in both lists and test 2 in neither; the visibility test expects 1 Visible, 3
    /// and 4 NotVisible, 2 DebugOnly.
    /// </summary>
    [TestSuiteConfiguration(SupportedTests = new[] { 1, 3 }, UnsupportedTests = new[] { 3, 4 })]
    [TestSuiteDescription(Name = "A", Order = 3)]
    public class RulesSuiteA : CameraTestSuite
    {
        public RulesSuiteA(TestEngine engine) : base(engine)
        {
        }

        // Declared before First, yet ordering by the Order values must put First ahead; the bodies
        // are never run.
        [TestDescription(Name = "Second", Order = 2)]
        public Task<AbsTestResult> Second(CancellationToken token) => null;

        [TestDescription(Name = "First", Order = 1)]
        public Task<AbsTestResult> First(CancellationToken token) => null;
    }

    /// <summary>
    /// Its tests carry no TestDescription, and the ordering test expects them as Alpha then Beta.
    /// </summary>
    [TestSuiteConfiguration(SupportedTests = new[] { 2 })]
    [TestSuiteDescription(Name = "B", Order = 1)]
    public class RulesSuiteB : CameraTestSuite
    {
        public RulesSuiteB(TestEngine engine) : base(engine)
        {
        }

        public Task<AbsTestResult> Beta(CancellationToken token) => null;

        public Task<AbsTestResult> Alpha(CancellationToken token) => null;
    }

    /// <summary>
    /// Has no Order of its own and is expected to follow B directly.
    /// </summary>
    [TestSuiteDescription(Name = "AfterB", OrderAfter = typeof(RulesSuiteB))]
    public class RulesSuiteAfterB : CameraTestSuite
    {
        public RulesSuiteAfterB(TestEngine engine) : base(engine)
        {
        }
    }

    /// <summary>
    /// The expected order places the two human-interaction suites by their Order values ahead of B,
    /// although B's Order is lower.
    /// </summary>
    [TestSuiteDescription(Name = "Human5", Order = 5, RequiresHumanInteraction = true)]
    public class RulesSuiteHuman5 : CameraTestSuite
    {
        public RulesSuiteHuman5(TestEngine engine) : base(engine)
        {
        }
    }

    [TestSuiteDescription(Name = "Human4", Order = 4, RequiresHumanInteraction = true)]
    public class RulesSuiteHuman4 : CameraTestSuite
    {
        public RulesSuiteHuman4(TestEngine engine) : base(engine)
        {
        }
    }

    /// <summary>
    /// Without an Order this suite is expected to come first.
    /// </summary>
    [TestSuiteDescription(Name = "NoOrder")]
    public class RulesSuiteNoOrder : CameraTestSuite
    {
        public RulesSuiteNoOrder(TestEngine engine) : base(engine)
        {
        }
    }

    public class RulesTests : IClassFixture<UnitFixture>
    {
        private readonly UnitFixture m_unit;

        public RulesTests(UnitFixture unit)
        {
            m_unit = unit;
        }

        [Fact]
        public async Task CompositeResultsTakeTheWorstAndAtLeastOneSuccessWarns()
        {
            TestEngine engine = m_unit.CreateEngine();
            var suite = new RulesCompositeSuite(engine);
            // Tests run in the order added, which the completed names below confirm.
            suite.AddTest(suite.Worst);
            suite.AddTest(suite.NotSupported);
            suite.AddTest(suite.AllFailures);
            suite.AddTest(suite.Mixed);
            suite.AddTest(suite.FailureCancelled);
            engine.AddTestSuite(suite);
            var completed = new List<AbsTestResult>();
            engine.TestCompleted += (sender, result) => completed.Add(result);

            await engine.Run();

            // Each array traces one test's steps, as worked through on its method.
            Assert.Equal(new[] { S.Success, S.SuccessWithRetries, S.SuccessWithWarnings, S.Cancelled, S.Failure, S.Failure }, suite.Steps[0]);
            Assert.Equal(new[] { S.NotSupported, S.Success, S.Success, S.Failure, S.Failure }, suite.Steps[1]);
            Assert.Equal(new[] { S.Failure, S.Failure }, suite.Steps[2]);
            Assert.Equal(new[] { S.Success, S.SuccessWithRetries, S.SuccessWithWarnings, S.SuccessWithWarnings }, suite.Steps[3]);
            Assert.Equal(new[] { S.Failure, S.Failure, S.SuccessWithWarnings }, suite.Steps[4]);
            Assert.Equal("Worst NotSupported AllFailures Mixed FailureCancelled", string.Join(" ", completed.Select(r => r.Name)));
            // The final status of each test equals the last step recorded for it.
            Assert.Equal(new[] { S.Failure, S.Failure, S.Failure, S.SuccessWithWarnings, S.SuccessWithWarnings }, completed.Select(r => r.Status).ToArray());
            Assert.All(completed, r => Assert.Equal("Composite", r.SuiteName));
        }

        [Fact]
        public void EngineOrdersSuitesAndTheirTests()
        {
            TestEngine engine = m_unit.CreateEngine();
            var a = new RulesSuiteA(engine);
            a.AddTest(a.Second);
            a.AddTest(a.First);
            var b = new RulesSuiteB(engine);
            b.AddTest(b.Beta);
            b.AddTest(b.Alpha);
            var suites = new List<TestSuite> { a, new RulesSuiteHuman5(engine), new RulesSuiteAfterB(engine), b, new RulesSuiteNoOrder(engine), new RulesSuiteHuman4(engine) };
            // Three insertion orders, as listed, reversed and rotated by three, must all yield the
            // same order, so the result does not depend on the order of adding.
            foreach (var added in new[] { suites, Enumerable.Reverse(suites).ToList(), suites.Skip(3).Concat(suites.Take(3)).ToList() })
            {
                // A fresh engine per round keeps suites from accumulating; the same suite objects
                // are reused.
                TestEngine ordering = m_unit.CreateEngine();
                added.ForEach(ordering.AddTestSuite);
                ordering.OrderTestSuites();
                Assert.Equal("NoOrder Human4 Human5 B AfterB A", string.Join(" ", ordering.GetTestSuites().Select(s => s.GetTestSuiteNameAttribute())));
            }
            // Ordering the suites also sorted the tests inside them, on the shared suite objects.
            Assert.Equal("First Second", string.Join(" ", a.TestList.Select(t => t.Method.Name)));
            Assert.Equal("Alpha Beta", string.Join(" ", b.TestList.Select(t => t.Method.Name)));
        }

        [Fact]
        public void VisibilityFollowsTheSuiteConfigurationAndCloneKeepsTheDescription()
        {
            TestEngine engine = m_unit.CreateEngine();
            TestSuiteConfiguration both = new RulesSuiteA(engine).GetTestSuiteConfiguration();
            TestSuiteConfiguration supportedOnly = new RulesSuiteB(engine).GetTestSuiteConfiguration();
            // The type stays the same, so only the configuration and the test number decide the
            // visibility.
            Visibility Of(int order, TestSuiteConfiguration config)
            {
                var description = new TestDescription { Order = order };
                description.SetVisibilityFromConfiguration(typeof(RulesSuiteA), config);
                return description.Visibility;
            }

            Assert.Equal(Visibility.Visible, Of(1, both));
            Assert.Equal(Visibility.NotVisible, Of(3, both));
            Assert.Equal(Visibility.NotVisible, Of(4, both));
            Assert.Equal(Visibility.DebugOnly, Of(2, both));
            Assert.Equal(Visibility.Visible, Of(2, supportedOnly));
            // Without a configuration a test is DebugOnly.
            Assert.Equal(Visibility.DebugOnly, Of(1, null));

            var original = new TestDescription { Name = "n", Description = "d", Parameter = "p", RequirementInfo = "r", Order = 7, Visibility = Visibility.Visible };
            var copy = (TestDescription)original.Clone();
            Assert.NotSame(original, copy);
            Assert.True(copy.Equals(original));
            Assert.Equal(7, copy.Order);
            Assert.Equal(Visibility.Visible, copy.Visibility);
            // Equality ignores Order, so changing it keeps the copy equal, while a different
            // RequirementInfo breaks equality without touching the original.
            copy.Order = 8;
            Assert.True(copy.Equals(original));
            copy.RequirementInfo = "other";
            Assert.False(copy.Equals(original));
            Assert.Equal("r", original.RequirementInfo);
            Assert.False(original.Equals(null));
        }

        [Fact]
        public void ErrorMessagesFollowTheExceptionKind()
        {
            // One result is reused; each call sets its status as well as returning the message.
            var result = new TestResult();
            Assert.Equal(LogMsg.END_OF_SECTION + "This test case has been aborted by the user", TestCaseException.GetErrorMessage(new TaskCanceledException(), result));
            Assert.Equal(S.Cancelled, result.Status);

            // A NotSupported test-case exception gives the indented NOT SUPPORTED line and the
            // NotSupported status.
            Assert.Equal("     NOT SUPPORTED: no zoom", TestCaseException.GetErrorMessage(new TestCaseException(S.NotSupported, "no zoom", 20), result));
            Assert.Equal(S.NotSupported, result.Status);

            // A suite exception reports FAILURE and sets Failure even when built with
            // NotSupported; the status is reset afterwards so the next call must set Failure
            // again.
            Assert.Equal("FAILURE: setup broke", TestCaseException.GetErrorMessage(new TestSuiteException(S.NotSupported, "setup broke"), result));
            Assert.Equal(S.Failure, result.Status);
            result.Status = S.Success;

            var unexpected = new InvalidOperationException("boom", new ArgumentException("bad"));
            // Other exceptions name the type and message, then each inner exception on a new line
            // after " ---> ".
            Assert.Equal("FAILURE: Encountered unexpected exception: InvalidOperationException: boom" + Environment.NewLine + " ---> ArgumentException: bad",
                TestCaseException.GetErrorMessage(unexpected, result));
            Assert.Equal(S.Failure, result.Status);
        }
    }
}
