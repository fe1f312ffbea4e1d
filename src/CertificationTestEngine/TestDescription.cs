using System;
using System.Linq;
using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Description of a test. To use with the <see cref="TestRunner"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class TestDescription : Attribute, ICloneable
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public string Parameter { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the requirement id that this test validates.
        /// </summary>
        public string RequirementInfo { get; set; }

        /// <summary>
        /// Gets or sets the EDCP test case identifier.
        /// </summary>
        /// <value>
        /// The EDCP test case identifier.
        /// </value>
        public int EDCPTestCaseId { get; set; }

        /// <summary>
        /// Gets or sets the TestCoverage constraint Ids.
        /// </summary>
        /// <value>
        /// The TestCoverage constraint Id.
        /// </value>
        public TestCoverageGenerator.TestConstraintId[] SatisfiedConstraints { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TestDescription"/> requires human interaction.
        /// </summary>
        public bool RequiresHumanInteraction { get; set; }

        /// <summary>
        /// Gets or sets the order in which the test should be run.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this test is a driver (extension or driver based) or not.
        /// </summary>
        /// <value>
        /// True if this test is a driver test, false otherwise.
        /// </value>
        public bool ExtensionOrDriverBased { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this test changes the unit state.
        /// </summary>
        public bool StateChangingTest { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the test.
        /// </summary>
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TestDescription"/> is obsolete.
        /// </summary>
        public bool Obsolete { get; set; }

        /// <summary>
        /// Gets or sets the requirement level.
        /// </summary>
        public TestRequirementLevel RequirementLevel { get; set; }

        /// <summary>
        /// Gets or sets the unit state required to run the test.
        /// </summary>
        /// <value>
        /// The unit state required to run the test.
        /// </value>
        public UnitStates RequiredUnitState { get; set; }

        /// <summary>
        /// Gets or sets the names of the configurable parameters that are required to run this test.
        /// </summary>
        public string[] RequiredConfigurableParameters { get; set; }

        /// <summary>
        /// Gets the pcap filter that should be used during this test.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public string Filter { get; set; }

        /// <summary>
        /// Gets the required caps (Role name) for this test.
        /// </summary>
        public string RequiredCaps { get; set; }

        /// <summary>
        /// Gets or sets the stability of this test.
        /// </summary>
        public TestStability TestStability { get; set; }

        /// <summary>
        /// Gets or sets the FastLane work item.
        /// </summary>
        /// <value>
        /// The FastLane work item.
        /// </value>
        public int FastLaneWorkItem { get; set; }

        /// <summary>
        /// Gets or sets the FastLane release version.
        /// </summary>
        /// <value>
        /// The FastLane release version.
        /// </value>
        public string FastLaneReleaseVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestDescription"/> class.
        /// </summary>
        public TestDescription()
        {
            // An attribute's constructor runs before the named arguments of its usage are applied,
            // so these are only the defaults for values a test leaves unset.
            RequirementLevel = TestRequirementLevel.Unknown;
            RequiredUnitState = UnitStates.NoCommunication;
            // The filter text contains "<ip>" literally and is stored as written.
            Filter = "host <ip> and tcp";
            RequiresHumanInteraction = false;
            TestStability = TestStability.Fluctuating;
            // An empty array rather than null, so callers can enumerate the required parameters
            // without a null check.
            RequiredConfigurableParameters = new string[0];
        }

        /// <summary>
        /// Check for equality with the specified description.
        /// </summary>
        /// <param name="a">The description to match.</param>
        /// <returns>Returns true when the descriptions are equals.</returns>
        public bool Equals(TestDescription a)
        {
            // Only Description, Parameter, Name and RequirementInfo are compared. Order,
            // Visibility, states and flags are ignored. This is an overload, not an override of
            // object.Equals, so collections and LINQ that use default equality do not call it.
            return a != null && Description == a.Description &&  Parameter == a.Parameter && Name == a.Name && RequirementInfo == a.RequirementInfo;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone already copies every property. The assignments below set the same
            // values again. string.Clone returns the same instance, so the strings are shared
            // either way.
            var testDesc = (TestDescription)MemberwiseClone();
            testDesc.Description = Description == null ? null : (string)Description.Clone();
            testDesc.Parameter = Parameter == null ? null : (string)Parameter.Clone();
            testDesc.Name = Name == null ? null : (string)Name.Clone();
            testDesc.Order = Order;
            testDesc.StateChangingTest = StateChangingTest;
            testDesc.Visibility = Visibility;
            testDesc.RequirementLevel = RequirementLevel;
            testDesc.RequiredUnitState = RequiredUnitState;
            testDesc.Filter = Filter == null ? null : (string)Filter.Clone();
            testDesc.StateChangingTest = StateChangingTest;
            testDesc.ExtensionOrDriverBased = ExtensionOrDriverBased;
            // The array is shared, not copied. Changing an element through the clone also changes
            // the original, and the same holds for SatisfiedConstraints.
            testDesc.RequiredConfigurableParameters = RequiredConfigurableParameters;
            return testDesc;
        }

        /// <summary>
        /// Sets the <see cref="Visibility"/> of this <see cref="TestDescription"/> according to the
        /// passed <see cref="TestSuiteConfiguration"/>.
        /// </summary>
        /// <param name="suiteType">Type of the suite declaring the method matching this <see cref="TestDescription"/></param>
        /// <param name="config">The <see cref="TestSuiteConfiguration"/> of our unit</param>
        public void SetVisibilityFromConfiguration(Type suiteType, TestSuiteConfiguration config)
        {
            // Order is the key looked up in both lists. "== true" turns a missing config or a
            // missing list into false rather than null.
            bool supported = config?.SupportedTests?.Contains(Order) == true;
            bool unsupported = config?.UnsupportedTests?.Contains(Order) == true;

            // Conflict between supported and unsupported flags
            if(supported && unsupported)
            {
                Visibility = Visibility.NotVisible;
            }
            else if(supported)
            {
                Visibility = Visibility.Visible;
            }
            else if(unsupported)
            {
                Visibility = Visibility.NotVisible;
            }
            else
            {
                // A test in neither list is shown only as DebugOnly, never as Visible.
                Visibility = Visibility.DebugOnly;
            }
        }
    }
}
