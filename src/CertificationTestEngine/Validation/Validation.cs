/*
 * Records a validation outcome as a status and message, with static helpers that build a failed or
 * a succeeded result.
 */
namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Validation
{
    public class ValidationResult
    {
        /// <summary>
        /// The private setters mean code outside this class can't change the result after
        /// construction.
        /// </summary>
        public ValidationStatus Status { get; private set; }
        public string Message { get; private set; }

        public ValidationResult(ValidationStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public bool Succeeded => Status == ValidationStatus.Succeeded;

        /// <summary>
        /// This is true for every status other than Succeeded, not just Failed.
        /// </summary>
        public bool Failed => !Succeeded;
    }

    public static class Validation
    {
        public static ValidationResult Failed(string message)
        {
            return new ValidationResult(ValidationStatus.Failed, message);
        }

        public static ValidationResult Successful(string message)
        {
            return new ValidationResult(ValidationStatus.Succeeded, message);
        }
    }
}
