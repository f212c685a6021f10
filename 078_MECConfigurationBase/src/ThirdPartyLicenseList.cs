/*
 * Lists third-party components with their version, license type and file name. Licenses has no
 * initializer, so it is null until assigned.
 */
namespace MEC.Configuration.Base
{
    using System;
    using System.Collections.Generic;

    [Serializable()]
    public class ThirdPartyLicenseListObj
    {
        public List<ThirdPartyLicense> Licenses { get; set; }
    }

    [Serializable()]
    public class ThirdPartyLicense
    {
        public string Component { get; set; }
        public string Version { get; set; }
        public string LicenseType { get; set; }
        public string FileName { get; set; }
    }
}
