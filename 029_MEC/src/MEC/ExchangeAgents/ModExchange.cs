namespace MEC.ExchangeAgents
{
	/// <summary>The Exchange versions of the MODEXCH setting (Rule://exchenv/exchenv), compared with its int value.</summary>
	internal static class ModExchange
	{
		public const int Exch2007 = 3;
		public const int Exch2010 = 4;
		public const int Exch2013 = 5;
	}
}
