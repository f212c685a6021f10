/*
 * Holds a named binary object as Base64 text with a unique Guid id, converting to and from bytes
 * on request.
 */
using System;
using System.Xml.Serialization;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for EmbeddedObject.
	/// </summary>
	[Serializable()]
	public class EmbeddedObject
	{
		public EmbeddedObject()
		{
			// Each new object gets a fresh Guid, and EmbeddedObjectsCollection.Add uses its string
			// form as the key.
			this._id = Guid.NewGuid();
		}
		
		private Guid _id;
		private string _name;
		private string _base64Data;

		public Guid Id
		{
			get
			{
				return this._id;
			}
			set{this._id = value;}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public string Base64Data
		{
			get
			{
				return this._base64Data;
			}
			set
			{
				this._base64Data = value;
			}
		}

		public byte[] GetBinaryData()
		{
			// Throws if the stored text is null or is not valid Base64.
			return Convert.FromBase64String(this._base64Data);
		}

		public void SetBinaryData(byte[] binaryData)
		{
			this._base64Data = Convert.ToBase64String(binaryData);
		}

		public override string ToString()
		{
			return this.Name;
		}
	}
}
