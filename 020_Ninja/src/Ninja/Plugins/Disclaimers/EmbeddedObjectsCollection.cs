using System;
using Microsoft.Practices.EnterpriseLibrary.Common;
using System.Xml.Serialization;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for EmbeddedObjectsCollection.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(int))]
	[XmlInclude(typeof(EmbeddedObject))]
	[XmlInclude(typeof(long))]
	[XmlInclude(typeof(string))]
	public class EmbeddedObjectsCollection: DataCollection
	{
		public EmbeddedObject this[int index]
		{
			get{return (EmbeddedObject)base.BaseGet(index);}
			set{base.BaseSet(index, value);}
		}

		#region De-Serialize Constructor
        /// <summary>
        /// This constructor is used when the object needs to be De-serialized
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected EmbeddedObjectsCollection(System.Runtime.Serialization.SerializationInfo info, 
                                System.Runtime.Serialization.StreamingContext context):
            base(info, context)
        {
            
        }
        #endregion

		/// <summary>
		/// Constructs a new EmbeddedObjectsCollection.
		/// </summary>
		public EmbeddedObjectsCollection()
		{
		}

		/// <summary>
		/// Gets or sets embedded object associated to the specified id.
		/// </summary>
		public EmbeddedObject this[string id]
		{
			get{return base.BaseGet(id) as EmbeddedObject;}
			set{base.BaseSet(id, value);}
		}

		/// <summary>
		/// Adds an embedded object to this collection.
		/// </summary>
		/// <param name="embeddedObject"></param>
		public void Add(EmbeddedObject embeddedObject)
		{
			base.BaseAdd(embeddedObject.Id.ToString(), embeddedObject);
		}

		/// <summary>
		/// Adds an embedded object to this collection.
		/// </summary>
		/// <param name="embeddedObject"></param>
		public void Add(object embeddedObject)
		{
			this.Add((EmbeddedObject)embeddedObject);
		}

		public new void CopyTo(EmbeddedObject[] array, int index)
		{
			base.CopyTo(array, index);
		}
	}
}
