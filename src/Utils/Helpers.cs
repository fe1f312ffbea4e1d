using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Lantedor.UnitCertificationTool.Utils.Configurable;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Helpers shared by the engine.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Gets the file version of the engine's assembly.
        /// </summary>
        public static string GetAssemblyFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(typeof(Helpers).Assembly.Location).FileVersion;
        }

        /// <summary>
        /// Gets the names of the required parameters that the configuration lacks or leaves empty.
        /// </summary>
        public static List<string> CheckRequiredConfigurableParameters(List<string> requiredParameters, IImmutableConfigurableParameters parameters)
        {
            return requiredParameters.Where(name => string.IsNullOrEmpty(parameters.GetString(name))).ToList();
        }

        /// <summary>
        /// Builds the diagnostics naming the missing configurable parameters.
        /// </summary>
        public static string BuildMissingConfigurableParameterStringForDiagnostics(List<string> missingParameters)
        {
            return "The following configurable parameters are missing or empty: " + string.Join(", ", missingParameters) +
                ". Please set them and run the test again.";
        }

        /// <summary>
        /// Prints the exception, its inner exceptions and its stack trace.
        /// </summary>
        public static string GetPrettyPrintedException(Exception e)
        {
            var builder = new StringBuilder(e.GetType().Name + ": " + e.Message);
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
                builder.Append(Environment.NewLine + " ---> " + inner.GetType().Name + ": " + inner.Message);
            }
            if (e.StackTrace != null)
            {
                builder.Append(Environment.NewLine + e.StackTrace);
            }
            return builder.ToString();
        }
    }
}
