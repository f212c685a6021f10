/*
 * Immutable holder for a security identifier's raw bytes, string form, account name, domain and
 * type. Two instances compare equal by their raw bytes.
 */
namespace LANDETRO.Installer.Actions
{
    public class SecurityIdentifier
    {
        private readonly byte[] _sidBuffer;
        private readonly string _sidString;
        private readonly string _accountName;
        private readonly string _domain;
        private readonly SecurityIdentifierType _sidType;

        public SecurityIdentifier(byte[] sidBuffer, string sidString, string accountName, SecurityIdentifierType sidType, string domain)
		{
			_sidBuffer = sidBuffer;
			_sidString = sidString;
			_accountName = accountName;
			_domain = domain;
			_sidType = sidType;
		}

		public string Value
		{
			get { return _sidString; }
		}

		public string Name
		{
			get { return _accountName; }
		}

		public SecurityIdentifierType Type
		{
			get { return _sidType; }
		}

		public byte[] Raw
		{
			get { return _sidBuffer; }
		}

		/// <summary>
		/// Equality is the same reference, or raw buffers of equal length with equal bytes. The
		/// string form, name and type are ignored, so two instances with the same bytes but
		/// different account names are equal. Any object that is not a SecurityIdentifier gives
		/// false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is SecurityIdentifier)
			{
				var other = (SecurityIdentifier)obj;
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				if (_sidBuffer != null && other._sidBuffer != null && _sidBuffer.Length != other._sidBuffer.Length)
				{
					return false;
				}
				for (int i = 0; i < _sidBuffer.Length; i++)
				{
					if (_sidBuffer[i] != other._sidBuffer[i])
					{
						return false;
					}
				}

				return true;
			}
			return false;
		}
	}
}
