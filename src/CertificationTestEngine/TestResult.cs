using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Extended Test result object. Contains the request/response pair (when applicable) associated with this Result
    /// </summary>
    public class TestResult : AbsTestResult
    {
        /// <summary>
        /// The request
        /// </summary>
        private string m_request;

        /// <summary>
        /// The response
        /// </summary>
        private string m_response;

        /// <summary>
        /// The parameter
        /// </summary>
        private string m_parameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestResult"/> class.
        /// </summary>
        public TestResult()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestResult"/> class.
        /// </summary>
        /// <param name="suiteName">The Suite Name.</param>
        /// <param name="testDesc">The Test Description</param>
        public TestResult(string suiteName, TestDescription testDesc) 
            : base(suiteName, testDesc.Name, testDesc.Description)
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestResult"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="status">The status.</param>
        /// <param name="details">The details.</param>
        /// <param name="value">The value.</param>
        public TestResult(string request, string response, ResultStatus status, string details, string value)
        {
            // Unlike the suite overload, no suite name or test description reaches the base, and
            // Parameter stays null.
            m_request = request;
            m_response = response;
            Status = status;
            Details = details;
            Value = value;
        }

        /// <summary>
        /// Inherited state is handed to the base constructor. Only the three strings kept in this
        /// class are copied below.
        /// </summary>
        public TestResult(TestResult result) : base(result)
        {
            // The copy shares the same string instances. Strings are immutable, so setting Request
            // on one result later leaves the other unchanged.
            m_request = result.m_request;
            m_response= result.m_response;
            m_parameter= result.m_parameter;
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        /// <value>
        /// The request.
        /// </value>
        public string Request
        {
            get => m_request;
            set => m_request = value;
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        public string Response
        {
            get => m_response;
            set => m_response = value;
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public string Parameter
        {
            get => m_parameter;
            set => m_parameter = value;
        }
    }
}
