/*
 * Stores strings by integer ID in a Hashtable; ID_ACTION is the one ID defined here.
 */
using System.Collections;

namespace MEC
{
	public class ItemStateSchema
	{
		/*
		 * Parameters describing one State detail
		 */
		public static readonly int ID_ACTION = 1; 
	}

	public class ItemState
	{
		private System.Collections.Hashtable _state;
		
		internal ItemState()
		{
			_state = new Hashtable();
		}

		public string GetState(int ID)
		{
			string res = (string) _state[ID];
			// Missing keys and stored nulls both come back as an empty string.
			if (res == null)
				return string.Empty;
			else
				return res;
		}

		public void SetState(int ID, string Value)
		{
			_state[ID] = Value;
		}
	}
}
