/*
 * Wraps a License so it can be shown as one text item. ToString fills the localized ItemFormat
 * string with the product key and the seat count, and a missing License gives an empty string.
 */
using Unicorn.AccountsApi.Client.Models;

namespace UnicornAuthorization.Models
{
    public class LicenseView
    {
        public License License { get; set; }

         public override string ToString()
        {
            if (License == null)
            {
                return string.Empty;
            }

            string format = Resources.LicenseView.ItemFormat;
            string key = License.ProductKey;
            // A Seats1 value of int.MaxValue is shown as the localized Unlimited text; with
            // ItemFormat "{0}: {1}", key K and 5 seats give "K: 5".
            string seats = License.Seats1 != int.MaxValue
                ? License.Seats1.ToString()
                : Resources.LicenseView.Unlimited;

            return string.Format(format, key, seats);
        }
    }
}
