/*
 * Abstract base for every policy: it holds an integer ID, a name, an enabled flag and a default
 * flag, orders policies by ID, and implements INinjaSettings so a deserialized policy can be
 * returned by the loader. Clone makes a deep copy by running the object through BinaryFormatter.
 * The lock field is NonSerialized, so copies never carry it.
 */
using System;
using System.IO;
using System.Runtime;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;


namespace Ninja.Core.Policies
{
    /// <summary>
    /// This serves as base for any policy.
    /// </summary>
    [Serializable()]
    public abstract class Policy : IComparable, NinjaImporter.NinjaSettings.INinjaSettings
    {
        #region Class Members
        /// <summary>
        /// Never assigned in this class, and being NonSerialized it is null in any object produced
        /// by Clone, since binary deserialization runs no constructor.
        /// </summary>
        [NonSerialized]
        protected ReaderWriterLock _policyLock;
        /// <summary>
        /// The unique ID assigned to this policy
        /// </summary>
        protected int _id;
        /// <summary>
        /// Name for this police. This has to unique within the system.
        /// </summary>
        protected string _name;

        /// <summary>
        /// A flag which describes whether the policy is enabled or not.
        /// </summary>
        protected bool _enabled;

        /// <summary>
        /// Specifies whether the policy is default or not.
        /// </summary>
        protected bool _isDefault;     
        #endregion

        #region .ctors
        /// <summary>
        /// Default constructor
        /// </summary>
        public Policy()
        {       
            // Fields are assigned directly, so a new policy starts with an empty name even though
            // the Name setter rejects one.
            _id = 0;
            _name = String.Empty;
            _enabled = true;
            _isDefault = false;
        }
        #endregion 
        #region Public Methods
        public abstract System.Version CurrentVersion
        {
            get;
        }

        public int ID
        {
            set
            {
                _id = value;
            }
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Name for a policy. This is unique to a policy.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null and empty both throw ArgumentNullException; during XML deserialization an
                // empty Name element therefore fails the whole load, wrapped by XmlSerializer in
                // an InvalidOperationException.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value", "Invalid name for the policy");
                }
                _name = value;
            }
        }

        /// <summary>
        /// Indicates whether the plicy should be applied to the subject.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Specifies whether the policy is default or not.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
            }
        }

        public object Clone()
        {
            object obj = null;
            MemoryStream memoryStream = new MemoryStream();
            try
            {                
                // The Clone context lets serialization callbacks tell a copy from a persisted
                // save; every object reachable from this policy must be serializable, or Serialize
                // throws SerializationException.
                BinaryFormatter formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                formatter.Serialize(memoryStream, this);
                // Rewinds so Deserialize reads the bytes just written; the result is a detached
                // deep copy of the derived type.
                memoryStream.Seek(0, SeekOrigin.Begin);
                obj = formatter.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                memoryStream.Close();
            }
            return obj;
        }

        public override string ToString()
        {
            return this.Name;
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Only IDs are compared: IDs 2 and 5 give -1, 5 and 2 give 1, and two policies sharing
            // an ID give 0 whatever their names.
            int result = 0;
            if (obj is Policy)
            {
                Policy policy = obj as Policy;
                // Policies are ordered by ID. A policy with a lower ID
                // comes before the target policy.
                if (this.ID < policy.ID)
                {
                    result = -1;
                }
                else if (this.ID > policy.ID)
                {
                    result = 1;
                }
            }
            else
            {
                // Any non-Policy argument throws here; a null argument instead fails with
                // NullReferenceException while this message is built, because obj.ToString() is
                // called on it.
                throw new InvalidOperationException("A Policy can be compared only with another policy: " + obj.ToString());
            }
            return result;
        }
        #endregion
    }
   
}
