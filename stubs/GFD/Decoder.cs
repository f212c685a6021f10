// Stands in for GFD.Decoder, the product's licence key decoder (not in this code). A licence check
// stays in force: this stand-in decodes no key. Init accepts the product id, Decode refuses every
// key, and the values of a decoded key stay 0.
namespace GFD
{
	public class Decoder
	{
		public bool Init(int productId)
		{
			return true;
		}

		public bool Decode(string licenseKey)
		{
			return false;
		}

		public int GetNum(int index) { return 0; }
		public int GetPurchaseYear() { return 0; }
		public int GetPurchasemonth() { return 0; }
		public int GetPurchaseday() { return 0; }
		public int GetMaintenanceMonths() { return 0; }
	}
}
