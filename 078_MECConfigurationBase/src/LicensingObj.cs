using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// This object contains information related to licensing and available licensed features of the program
    /// </summary>
    [Serializable]
    public class LicensingObj
    {
        /// <summary>
        /// True if the product is licensed, false otherwise
        /// </summary>
        public bool IsLicenseValidKey { get; set; }


        /// <summary>
        /// True if the engine feature is licensed, false otherwise
        /// </summary>
        public bool IsLicenseEngineEnabled { get; set; }

        /// <summary>
        /// True if the product is under evaluation, false otherwise
        /// </summary>
        public bool IsLicenseEvaluation { get; set; }

        /// <summary>
        /// True if the evalution expired, false otherwise
        /// </summary>
        public bool IsLicenseEvaluationExpired { get; set; }

        /// <summary>
        /// True if the anti virus has update contract, false otherwise
        /// </summary>
        public bool IsLicenseAvUpdateContract { get; set; }

        /// <summary>
        /// True if the time is about to expire, false otherwise
        /// </summary>
        public bool IsAboutToExpire { get; set; }

        /// <summary>
        /// True is the anti virus update contract has expired
        /// </summary>
        public bool IsLicenseAvExpired { get; set; }

        public bool IsOneYearFreeUpdates { get; set; }

        /// <summary>
        /// Leicense key associated with the product
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// ProductId (there is an Id for each product item)
        /// </summary>
        public int ProductId { get; set; }
        /// <summary>
        /// ComponentId (there is an Id for each product item)
        /// </summary>
        public string ComponentId { get; set; }

        /// <summary>
        /// Engine flag
        /// </summary>
        public int EngineFlag { get; set; }

        /// <summary>
        /// Antivirus update days remaining
        /// </summary>
        public double UpdateDaysLeft { get; set; }

        /// <summary>
        /// Evalution days left
        /// </summary>
        public double EvaluationDaysLeft { get; set; }

    }
}
