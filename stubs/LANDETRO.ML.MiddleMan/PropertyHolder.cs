// Stand-in for the property holder that the native propbag.dll (CreatePropertyHolder) creates: a bag
// of named values that keeps the order they were written in. The queues read their settings from it
// (Init) and producers hand an item to the queue in it (SubmitItem); both read it back through
// IMiddleManPropertyBagEnum, as the native queue does. The auto-update publisher (025) hands its
// properties to the repository in it and reads the repository's answer back (MEC.Repository.IPropertyBag).
using System;
using System.Collections.Generic;

namespace LANDETRO.ML.MiddleMan
{
	/// <summary>OLE IPropertyBag as the queue library takes it (members its callers use).</summary>
	public interface IPropertyBag
	{
		void Write(string pszPropName, ref object pVar);
	}

	/// <summary>The writable side of a received queue message.</summary>
	public interface IMiddleManPropertyBag
	{
		void Write(string pszPropName, ref object pVar);
	}

	/// <summary>Named values in write order; writing a name again replaces its value.</summary>
	public class PropertyHolder : IPropertyBag, IMiddleManPropertyBag, IMiddleManPropertyBagEnum, MEC.Repository.IPropertyBag,
		SelraNix.ML.MiddleMan.IPropertyBag, SelraNix.ML.MiddleMan.IMiddleManPropertyBag, SelraNix.ML.MiddleMan.IMiddleManPropertyBagEnum
	{
		readonly List<string> names = new List<string>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		int next;

		public void Write(string pszPropName, ref object pVar)
		{
			lock (values)
			{
				if (!values.ContainsKey(pszPropName))
					names.Add(pszPropName);
				values[pszPropName] = pVar;
			}
		}

		/// <summary>The value written under the name (varType 0: as written); fails when the bag does not hold it.</summary>
		public void RemoteRead(string pszPropName, ref object pVar, MEC.Repository.IErrorLog pErrorLog, uint varType, object pUnkObj)
		{
			lock (values)
				if (!values.TryGetValue(pszPropName, out pVar))
					throw new System.Runtime.InteropServices.COMException("The property is not in the bag: " + pszPropName, unchecked((int)0x80070057));
		}

		public void Reset()
		{
			next = 0;
		}

		/// <summary>The next name and value; an empty name once all were given.</summary>
		public void Next(out string pszPropName, out object pVarPropValue)
		{
			lock (values)
			{
				if (next < names.Count)
				{
					pszPropName = names[next++];
					pVarPropValue = values[pszPropName];
				}
				else
				{
					pszPropName = string.Empty;
					pVarPropValue = null;
				}
			}
		}

		/// <summary>Every name and value of a bag that enumerates itself, as the native queue reads it.</summary>
		internal static Dictionary<string, object> ReadAll(object bag)
		{
			IMiddleManPropertyBagEnum e = bag as IMiddleManPropertyBagEnum;
			if (e == null)
				throw new ArgumentException("The property bag cannot be read", "bag");
			Dictionary<string, object> all = new Dictionary<string, object>();
			e.Reset();
			while (true)
			{
				string name;
				object value;
				e.Next(out name, out value);
				if (string.IsNullOrEmpty(name))
					return all;
				all[name] = value;
			}
		}
	}
}
