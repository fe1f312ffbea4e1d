using System;
using System.IO;
using System.Linq;

namespace Lantedor.UnitCertificationTool.Utils.Configurable
{
    /// <summary>
    /// The program-wide configurable parameters, loaded from the defaults file in the program's folder.
    /// </summary>
    public class GlobalConfigurableParameters : AbstractConfigurableParameters
    {
        private const string DefaultsFileName = "GlobalConfigurableParameters.config";
        private static GlobalConfigurableParameters s_instance;

        /// <summary>
        /// Loads the default values: one "Name=Value" a line.
        /// </summary>
        public GlobalConfigurableParameters()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultsFileName);
            foreach (string line in File.ReadAllLines(path).Where(line => line.Contains("=")))
            {
                int separator = line.IndexOf('=');
                SetValue(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
            }
        }

        /// <summary>
        /// Gets the program-wide instance.
        /// </summary>
        public static GlobalConfigurableParameters GetInstance()
        {
            return s_instance ?? (s_instance = new GlobalConfigurableParameters());
        }
    }
}
