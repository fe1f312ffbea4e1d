using System;
using Lantedor.UnitCertificationTool.ManagedOnlyUtils.EDCP;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Defines a suite of tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class TestSuiteDescription : Attribute
    {
        /// <summary>
        /// This is used only while OrderAfter is null. Otherwise Order is derived and this stored
        /// value is ignored.
        /// </summary>
        private int m_order;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }
        
        /// <summary>
        /// Gets or sets the EDCP test suite identifiers in the suite.
        /// </summary>
        /// <value>
        /// The EDCP test suite identifiers.
        /// </value>
        public TestSuiteId[] EDCPTestSuiteIds { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the test suite after which this test suite must be run.
        /// </summary>
        /// <value>
        /// The order after.
        /// </value>
        public Type OrderAfter { get; set; }

        /// <summary>
        /// True if the test suite must be ignored.
        /// </summary>
        /// <value>
        /// The ignore.
        /// </value>
        public bool Ignore { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:TestSuiteDescription"/> is obsolete.
        /// </summary>
        public bool Obsolete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TestSuiteDescription"/> requires human interaction.
        /// </summary>
        public bool RequiresHumanInteraction { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// This value must be unique.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int Order
        {
            // This is derived on every read by walking the OrderAfter chain. If C has Order 5, B
            // after C gives 6 and A after B gives 7. A cycle in the chain recurses without end.
            get => OrderAfter != null ? GetOrderAfterType(OrderAfter) : m_order;
            set => m_order = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSuiteDescription"/> class.
        /// </summary>
        public TestSuiteDescription()
        {
            // Named arguments in an attribute usage are applied after this constructor, so these
            // are only the defaults.
            Order = 0;
            OrderAfter = null;
            Ignore = false;
            RequiresHumanInteraction = false;
        }

        /// <summary>
        /// Gets the order following the one of the given test suite.
        /// </summary>
        /// <returns>Returns the order of the test suite or 0 if the suite is not found.</returns>
        private static int GetOrderAfterType(Type t)
        {
            // Attributes inherited from base classes count too. When several are applied, only the
            // first one returned is used.
            var desc = t.GetCustomAttributes(typeof(TestSuiteDescription), true);
            if (desc.Length > 0)
            {
                // The suite is placed one step after its target, so suites after the same target
                // get the same Order.
                return ((TestSuiteDescription)desc[0]).Order + 1;
            }
            // A target without the attribute yields 0 here, not 1.
            return 0;
        }
    }

    /// <summary>
    /// Defines a test suite configuration
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TestSuiteConfiguration : Attribute
    {
        /// <summary>
        /// Gets the order of the tests that are supported by the target test suite.
        /// </summary>
        /// <value>
        /// The tests to include.
        /// </value>
        public int[] SupportedTests;

        /// <summary>
        /// Gets the order of the tests that are not supported by the target test suite.
        /// </summary>
        /// <value>
        /// The tests to exclude.
        /// </value>
        public int[] UnsupportedTests;
    }
}
