/*
 * Registry check that passes when the value read equals any entry in ExpectedValues. Equality and
 * hashing look only at Name, so two requirements on the same value name compare equal whatever
 * values they expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    [Serializable]
    public class RegistryValueRequirement : RegistryValueCheck
    {
        private List<object> _expectedValues = new List<object>();

        /// <summary>
        /// Entries are deserialized as plain objects, so their runtime type decides whether they
        /// can match.
        /// </summary>
        [XmlArray("ExpectedValues")]
        public List<object> ExpectedValues
        {
            get { return _expectedValues; }
            set { _expectedValues = value; }
        }
        
        public bool Equals(RegistryValueRequirement other)
        {
            return string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((RegistryValueRequirement) obj);
        }

        public override int GetHashCode()
        {
            if (Name == null)
            {
                return 0;
            }

            // A null Name hashes to 0, which stays consistent with string.Equals treating two
            // nulls as equal.
            return Name.GetHashCode();
        }

        public override bool VerifyValue(object registryValue)
        {
            // object.Equals compares both type and value, so a boxed int 1 never equals the string
            // "1". An empty list always fails.
            return ExpectedValues.Any(v => v.Equals(registryValue));
        }
    }
}
