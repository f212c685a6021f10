namespace MEC.Configuration.Base
{
    public enum LicensingStatus
    {
        Licensed,
        NotLicensed,
        EvaluationLicense,
        EvaluationExpired
    }
}
