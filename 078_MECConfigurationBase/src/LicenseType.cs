/*
 * Any through FullEmailSecurity take 0 to 3 by order, and the aliases reuse those values. Standard
 * onward are numbered explicitly from 4 to 15, so they do not overlap the first four; Enterprise
 * and EDITION_ENTERPRISE are both 6, and trial equals Evaluation, 14.
 */
namespace MEC.Configuration.Base
{
    public enum LicenseType
    {
        Any = 0,
        AntiSpam,
        EmailSecurity,
        FullEmailSecurity,
        ANTISPAM = AntiSpam,
        LicenseTypeMainPlusAntiSpam = AntiSpam,
        ANTIMALWARE = EmailSecurity,
        LicenseTypeMainPlusEmailSecurity = EmailSecurity,
        ANTIMALWAREANDANTISPAM = FullEmailSecurity,
        Full = FullEmailSecurity,
        LicenseTypeMain = Any,
        none = Any,
        Standard = 4,
        Professional = 5,
        Enterprise = 6,
        EDITION_ENTERPRISE = Enterprise,
        EDITION_CORPORATE = 7,
        ProductSuite = 8,
        Subscription = 9,
        PerpetualAS = 10,
        PerpetualNL = 11,
        TRIAL_MONTH = 12,
        TRIAL_YEAR = 13,
        Evaluation = 14,
        trial = Evaluation,
        EducationVersion = 15
    }
}
