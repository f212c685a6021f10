/*
 * Licensed through EvaluationExpired are 0 to 3 by order, and the next ten names alias them.
 * ExemptGovernment is set to 4, following EvaluationExpired. The default value, 0, is Licensed.
 */
namespace MEC.Configuration.Base
{
    public enum LicensingStatus
    {
        Licensed,
        NotLicensed,
        EvaluationLicense,
        EvaluationExpired,
        LICENSED = Licensed,
        LS_LICENSED = Licensed,
        PaidLicense = Licensed,
        NONE = NotLicensed,
        LS_NOT_LICENSED = NotLicensed,
        UNKNOWN_LICENSE = NotLicensed,
        EVALUATION = EvaluationLicense,
        LS_EVALUATION = EvaluationLicense,
        OnTrialMode = EvaluationLicense,
        LS_EVALUATION_EXPIRED = EvaluationExpired,
        ExemptGovernment = 4
    }
}
