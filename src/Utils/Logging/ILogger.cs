namespace Lantedor.UnitCertificationTool.Utils.Logging
{
    /// <summary>
    /// Writes the details of the running test into the test log.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Logs a line.</summary>
        void Log(string message, int indentLvl = 0);

        /// <summary>Logs text on the current line.</summary>
        void LogAppend(string message, int indentLvl = 0);

        /// <summary>Logs a failure.</summary>
        void LogFailure(string message, int indentLvl = 0);

        /// <summary>Logs a warning.</summary>
        void LogWarning(string message, int indentLvl = 0);

        /// <summary>Logs an information.</summary>
        void LogInfo(string message, int indentLvl = 0);

        /// <summary>Logs a success.</summary>
        void LogSuccess(string message, int indentLvl = 0);

        /// <summary>Logs something the unit does not support.</summary>
        void LogNotSupported(string message, int indentLvl = 0);

        /// <summary>Logs the trace of a telnet exchange.</summary>
        void LogTelnetTrace(string trace);
    }
}
