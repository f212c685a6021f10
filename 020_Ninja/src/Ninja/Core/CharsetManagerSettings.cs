/*
 * Holds the character set manager settings: a list of custom charsets and the name of a standard
 * charsets file. XmlInclude registers Charset so XML serialization of the untyped ArrayList can
 * write its items.
 */
using System.Collections;
using System.Xml.Serialization;

namespace Ninja.Core
{
	/// <summary>
	/// Summary description for CharsetManagerSettings.
	/// </summary>
	[XmlInclude(typeof(Charset))]
	public class CharsetManagerSettings: NinjaImporter.NinjaSettings.INinjaSettings
	{
		public CharsetManagerSettings()
		{
			this._customCharsets = new ArrayList();
		}

		private ArrayList _customCharsets;
		private string _standardCharsetsFileName;

		public ArrayList CustomCharsets
		{
			get
			{
				return this._customCharsets;
			}
			set
			{
				this._customCharsets = value;
			}
		}

		public string StandardCharsetsFileName
		{
			get
			{
				return this._standardCharsetsFileName;
			}
			set
			{
				this._standardCharsetsFileName = value;
			}
		}
	}
}
