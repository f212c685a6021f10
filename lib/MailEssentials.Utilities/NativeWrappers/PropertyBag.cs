namespace MailEssentials.Utilities.NativeWrappers
{
	/// <summary>A property bag for the native libraries (the MiddleMan queues take it as theirs).</summary>
	public interface IPropertyBag
	{
		void Write(string pszPropName, ref object pVar);
	}

	/// <summary>Creates the property holder of propbag.dll (CreatePropertyHolder).</summary>
	public static class PropertyBag
	{
		class Holder : LANDETRO.ML.MiddleMan.PropertyHolder, IPropertyBag
		{
		}

		public static IPropertyBag CreatePropertyBag()
		{
			return new Holder();
		}
	}

	/// <summary>Write in the form callers use without ref.</summary>
	public static class PropertyBagExtensions
	{
		public static void Write(this IPropertyBag bag, string pszPropName, object pVar)
		{
			bag.Write(pszPropName, ref pVar);
		}
	}
}
