/*
 * Describes a named variable with a description, and builds its placeholder text by wrapping the
 * name in a fixed prefix and suffix.
 */
using System;
using System.Xml.Serialization;
using Ninja.Core;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for AdVariable.
	/// </summary>
	[Serializable()]
	public class ADVariable: IComparable
	{
		public const string AD_VARIABLE_PREFIX = "%ad_";
		public const string AD_VARIABLE_SUFFIX = "%";

		public ADVariable(string name, string description)
		{
			this._name = name;
			this._description = description;
		}
		
		public ADVariable()
		{
		}

		private string _name;
		private string _description;

		public string Name
		{
			get
			{
				return this._name;
			}
			set{this._name = value;}
		}

		[XmlIgnore()]
		public string VariableName
		{
			// For the name title this yields %ad_title%; it is marked XmlIgnore because it is
			// derived from Name.
			get{return string.Format("{0}{1}{2}", AD_VARIABLE_PREFIX, this._name, AD_VARIABLE_SUFFIX);}
		}
		
		public string Description
		{
			get
			{
				return this._description;
			}
			set{this._description = value;}
		}

		
		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			int retval = 0;

			// A non-ADVariable argument compares as equal (0). Otherwise names are compared with
			// culture-sensitive, case-sensitive string.Compare, where a null name sorts first.
			if(obj is ADVariable)
			{
				retval = string.Compare(this._name, ((ADVariable)obj)._name);
			}

			return retval;
		}

		#endregion
	}
}
