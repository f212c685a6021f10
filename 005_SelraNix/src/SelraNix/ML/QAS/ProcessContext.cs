/*
 * Drives the receive transaction of a middleman message: BeginTrans, then CommitTrans or
 * AbortTrans, and Message must be set before any of them. AbortTrans writes each entry of the
 * given table into the message's property bag before aborting. It passes 1 to the abort when
 * bSubmitToFailed is set, otherwise 0.
 */
using MEC.ConfigurationServices;
using SelraNix.ML.MiddleMan;
using System.Collections;

namespace SelraNix.ML.QAS
{
	internal class ProcessContext 
	{
		IMiddleManRxMessage  _message;
		internal bool bSubmitToFailed =false;
		internal bool bSuccess =false;
		
		internal void CommitTrans()
		{
			_message.ReceiveTransCommit();
		}

		internal void AbortTrans(Hashtable properties)
		{			
			// The message object must implement the property bag interface as well, or this cast
			// throws.
			IMiddleManPropertyBag propertyBag = (IMiddleManPropertyBag)_message;
			object val;			
			foreach (System.Collections.DictionaryEntry de in properties)
			{
				val = de.Value;
				propertyBag.Write( de.Key.ToString(), ref val );
			}
			if(bSubmitToFailed )
			{
				_message.ReceiveTransAbort(1);				
			}
			else
			{
				_message.ReceiveTransAbort(0);
			}
		}

		internal void BeginTrans()
		{
			_message.ReceiveTransBegin();
		}

		internal IMiddleManRxMessage Message 
		{
			get { return _message; }
			set { _message = value; }
		}
	}
}
