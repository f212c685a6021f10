// Stand-in for the OLE property bag that the native prophold.dll (CreatePropertyHolder) creates and
// the PickupSM COM server reads: a named set of values, written with Write and read back with Read.
using System;
using System.Collections.Generic;

namespace PickupSMLib
{
	/// <summary>OLE IErrorLog: where a property bag reports read errors.</summary>
	public interface IErrorLog
	{
		void AddError(string pszPropName, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo);
	}

	/// <summary>OLE IPropertyBag as the PickupSM type library declares it.</summary>
	public interface IPropertyBag
	{
		void Read(string pszPropName, out object pVar, IErrorLog pErrorLog);
		void Write(string pszPropName, ref object pVar);
	}

	/// <summary>The property holder: values by name (names compare without case).</summary>
	public class PropertyHolder : IPropertyBag
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public void Read(string pszPropName, out object pVar, IErrorLog pErrorLog)
		{
			if (!values.TryGetValue(pszPropName, out pVar))
				throw new ArgumentException("Property not in the bag: " + pszPropName, "pszPropName");
		}

		public void Write(string pszPropName, ref object pVar)
		{
			values[pszPropName] = pVar;
		}

		/// <summary>The value, or the default when the bag does not hold it.</summary>
		internal object Get(string name, object dflt)
		{
			object v;
			return values.TryGetValue(name, out v) ? v : dflt;
		}
	}

	/// <summary>prophold.dll's export.</summary>
	public static class PropHold
	{
		/// <summary>Creates an empty property holder; 0 (S_OK).</summary>
		public static uint CreatePropertyHolder(out IPropertyBag pBag)
		{
			pBag = new PropertyHolder();
			return 0;
		}
	}
}
