// Stands in for GFD.Decoder, the licence key decoder of the product's licence library, which is not
// available here. What it really does: decodes a licence key (purchase date, maintenance months,
// evaluation period) for a product family given to Init.
// This stand-in always refuses: Init succeeds, but no key ever decodes, and the dates stay unset.
// It never makes or accepts a key.
namespace GFD
{
	public class Decoder
	{
		public bool Init(int product) { return true; }
		public bool Decode(string key) { return false; }
		public int GetEvaluationPeriod() { return 0; }
		public int GetPurchaseYear() { return 0; }
		public int GetPurchasemonth() { return 0; }
		public int GetPurchaseday() { return 0; }
		public int GetMaintenanceMonths() { return 0; }
		public int GetNum(int index) { return 0; }
		public bool IsFlagSet(int flag) { return false; }
		public bool IsMaintenanceExpired() { return true; }
	}
}
