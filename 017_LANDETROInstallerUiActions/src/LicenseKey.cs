/*
 * Validates the license key the user typed into SERIALKEY while the installer UI runs, and reports
 * the result through the SERIALISVALID and PRODUCT_EDITION_ACTIVE properties. CheckSerialKey
 * rejects empty or 'evaluation' keys, decodes the key with a Decoder set up for ProductId, and
 * maps the decoded edition number onto ProductEditions. It accepts the key only while the purchase
 * date plus the maintenance months plus a 30-day grace has not passed. Every rejection shows a
 * message box with text from the UIText table and still returns Success, so the property, not the
 * action result, carries the outcome.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.UiActions
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using GFD;
    using LANDETRO.Installer.Actions.Core;

    /// <summary>
    /// Installer custom actions for license key decoding and verification.
    /// </summary>
    public class LicenseKey
    {
        /// <summary>
        /// Passed to Decoder.Init, which must succeed before any key is decoded.
        /// </summary>
        public const int ProductId = 76;

        /// <summary>
        /// Bit flags: to store the product edition
        /// - evaluation
        /// - NFR
        /// - MSP
        /// - partial eval
        /// - Norman Anti-Virus
        /// - BitDefender Anti-Virus
        /// - McAfee Anti-Virus
        /// - Kaspersky Anti-Virus
        /// - Zenvivio Anti-Virus
        /// </summary>
        public enum LicenseKeyFlags
        {
            /// <summary>
            /// Each flag is a distinct single bit, so several can be combined in one value with
            /// bitwise OR.
            /// </summary>
            Evaluation = 0x01,
            PartialEvaluation = 0x02,
            Nfr = 0x04,
            NormanAv = 0x08,
            BitDefenderAv = 0x10,
            McAfeeAv = 0x20,
            KasperskyAv = 0x40,
            ZenvivioAv = 0x80
        }

        public enum ProductEditions
        {
            AntispamOnly = 1,
            AntivirusOnly = 2,
            Combined = 3
        };

        [CustomAction("CheckSerialKey")]
        public static ActionResult CheckSerialKey(Session session)
        {
            var logger = session.GetUiLogger("CheckSerialKey");

            // Cleared first so that every early return below leaves the key marked invalid.
            session["SERIALISVALID"] = "0";
            string messageText = Helper.GetUiText(session, "LicenseKeyInvalid", "*The license key specified is invalid. Please recheck your license key and try again.");

            var decoder = new Decoder();
            // init the decoder with the product id
            if (!decoder.Init(ProductId))
            {
                logger.Error("Failed to initialize lic decoder");

                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ActionResult.Success;
            }

            var licenseKey = session["SERIALKEY"] ?? string.Empty;
            licenseKey = licenseKey.Trim();

            if (string.IsNullOrEmpty(licenseKey))
            {
                logger.Error("License key is empty");

                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ActionResult.Success;
            }
            // The comparison runs on the trimmed, lower-cased key, so 'Evaluation' or ' EVALUATION
            // ' is rejected too.
            if ("evaluation".Equals(licenseKey.ToLower()))
            {
                logger.Error("License key cannot be 'evaluation'");

                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ActionResult.Success;
            }

            // decode it
            if (!decoder.Decode(licenseKey))
            {
                logger.Error("License key is invalid");

                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ActionResult.Success;
            }

            var edition = decoder.GetNum(8);

            var activeProductEdition = default(ProductEditions);

            var productEditions = Enum.GetValues(typeof(ProductEditions)).Cast<ProductEditions>().ToArray();

            // Finds the enum member whose value equals the decoded number: 3 gives Combined, while
            // 4 matches nothing and leaves the default of 0.
            Array.ForEach(productEditions, proded =>
            {
                if (edition == (int)proded)
                {
                    activeProductEdition = proded;
                }
            });

            // Zero is not a ProductEditions member, so it means no match was found.
            if (activeProductEdition == 0)
            {
                logger.Warn("Could not retrieve product edition info from license key", "Warning");

                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return ActionResult.Success;
            }

            // purchase date
            var purchaseDate = new DateTime(decoder.GetPurchaseYear(), decoder.GetPurchasemonth(), decoder.GetPurchaseday());
            logger.Info("Purchase date: " + purchaseDate);

            // Worked example: with 12 maintenance months the key is accepted until one year and 30
            // days after the purchase date, and rejected from that moment on.
            var paidExpireDate = purchaseDate.AddMonths(decoder.GetMaintenanceMonths());
            paidExpireDate = paidExpireDate.AddDays(30.0);

            // Compared with local time; the key is valid strictly before paidExpireDate.
            if (DateTime.Now < paidExpireDate)
            {
                session["SERIALISVALID"] = "1";
                session["PRODUCT_EDITION_ACTIVE"] = ((int)activeProductEdition).ToString();
            }
            else
            {
                messageText = Helper.GetUiText(session, "LicenseKeyExpiried", "*The license key specified is experied. Please request a new license key and try again.");
                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                session["SERIALISVALID"] = "0";
                session["PRODUCT_EDITION_ACTIVE"] = "0";
            }

            return ActionResult.Success;
        }
    }
}
