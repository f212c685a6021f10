using System;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Common;
using System.Runtime.Serialization;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;

using Ninja.Core.ComponentModel;

namespace Ninja.Plugins.AVPlugin
{
	/// <summary>
	/// Summary description for AntivirusEngineInfo.
	/// <example>
	///		<AVEngine Name="ClamWin">
	///			<DisplayName>ClamWin Antivirus Engine</DisplayName>
	///			<Type>ClamAV</Type>
	///			<Version>0.86.1</Version>
	///		</AVEngine>
	///	</example>
	/// </summary>
	[Serializable]
	public class AntivirusEngineInfo
	{
		private string _name;
		private string _displayName;
		private string _type;
		private string _version;
		private bool _enabled;
		private int _priority;

		public AntivirusEngineInfo(){}
		public AntivirusEngineInfo(string name, string displayName, string type, string version, bool enabled)
		{
			_name = name;
			_displayName = displayName;
			_type = type;
			_version = version;
			_enabled = enabled;
			_priority = 0;
		}

		#region Properties
		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}

		public string DisplayName
		{
			get{ return _displayName; }
			set{ _displayName = value; }
		}

		public string Type
		{
			get{ return _type; }
			set{ _type = value; }
		}

		public string Version
		{
			get{ return _version; }
			set{ _version = value; }
		}

		public bool Enabled
		{
			get{ return _enabled; }
			set{ _enabled = value; }
		}

		public int Priority
		{
			get{ return _priority; }
			set{ _priority = value; }
		}
		#endregion
	}

	/// <summary>
	/// Collection of <see cref="AntivirusEngineInfo" /> objects keyed by name.
	/// </summary>
	[Serializable]
	public class AntivirusEngineInfoCollection : DataCollection
	{		
		/// <summary>
		/// Initializes a new instance of the AntivirusEngineInfoCollection class.
		/// </summary>
		public AntivirusEngineInfoCollection()
		{
		}

		/// <summary>
		///   Initializes an instance of the <see cref="AntivirusEngineInfoCollection" /> class,
		///   using the specified <paramref name="info">data object</paramref> and
		///   <paramref name="context"/>.
		/// </summary>
		/// <param name="info">
		///   <see cref="SerializationInfo" /> object containing data to be used to
		///   initialize this instance.
		/// </param>
		/// <param name="context">
		///   <see cref="StreamingContext" /> for the serialization
		/// </param>
		protected AntivirusEngineInfoCollection(SerializationInfo info, StreamingContext context) : base (info, context) { }

		/// <summary>
		///   Gets and sets a <see cref="AntivirusEngineInfo" /> from the collection at the specified index.
		/// </summary>
		/// <value>
		///   The <see cref="AntivirusEngineInfo" /> at the specified <paramref name="index" />.
		/// </value>
		/// <param name="index">Index of the <see cref="AntivirusEngineInfo" /> desired.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		///   <para><paramref name="index" /> is out of bounds.</para>
		///   <para>-or-.</para>
		///   <para><paramref name="index" /> equals the size of the collection.</para>
		/// </exception>
		public new AntivirusEngineInfo this[int index]
		{
			get { return (AntivirusEngineInfo)BaseGet(index); }
			set { BaseSet(index, value); }
		}

		/// <summary>
		/// Gets and sets the <see cref="AntivirusEngineInfo" /> in the collection identified by its name.
		/// </summary>
		/// <value>
		///   The <see cref="AntivirusEngineInfo" /> identfied by its <paramref name="name" />.
		/// </value>
		/// <param name="name">
		///    The key of the element in the <see cref="AntivirusEngineInfo" />.
		/// </param>
		public new AntivirusEngineInfo this[string name]
		{
			get { return BaseGet(name) as AntivirusEngineInfo; }
			set { BaseSet(name, value); }
		}

		/// <summary>
		///   Adds the specified <paramref name="AntivirusEngineInfo">AntivirusEngineInfo</paramref> to the collection.
		/// </summary>
		/// <param name="AntivirusEngineInfo">
		///   The <see cref="AntivirusEngineInfo" /> to add.
		/// </param>
		public void Add(AntivirusEngineInfo AntivirusEngineInfo)
		{
			BaseAdd(AntivirusEngineInfo.Name, AntivirusEngineInfo);
		}

		public void CopyTo(AntivirusEngineInfo[] array, int index)
		{
			IEnumerator e = this.GetEnumerator();
			while(e.MoveNext())
			{
				array.SetValue(e.Current, index++);
			}
		}
	}
}
