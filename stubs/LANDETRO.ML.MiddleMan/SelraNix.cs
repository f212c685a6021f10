// Stand-in for the MiddleMan queue library under the namespace of the older callers
// (SelraNix.ML.MiddleMan): the same queues and property holder as LANDETRO.ML.MiddleMan, whose
// interfaces these extend, so an item taken out under one name is the item under the other.
namespace SelraNix.ML.MiddleMan
{
	public interface IPropertyBag : LANDETRO.ML.MiddleMan.IPropertyBag
	{
	}

	public interface IMiddleManPropertyBag : LANDETRO.ML.MiddleMan.IMiddleManPropertyBag
	{
	}

	public interface IMiddleManPropertyBagEnum : LANDETRO.ML.MiddleMan.IMiddleManPropertyBagEnum
	{
	}

	public interface IMiddleManRxMessage : LANDETRO.ML.MiddleMan.IMiddleManRxMessage
	{
	}

	public interface IMiddleManRx : LANDETRO.ML.MiddleMan.IMiddleManRx
	{
		new IMiddleManRxMessage StartWaitOnQueue();
	}

	public interface IMiddleManRxRecovery : LANDETRO.ML.MiddleMan.IMiddleManRxRecovery
	{
		new IMiddleManRxMessage GetNext();
	}

	public interface IMiddleManTx : LANDETRO.ML.MiddleMan.IMiddleManTx
	{
	}

	public class MiddleManRxClass : LANDETRO.ML.MiddleMan.MiddleManRxClass, IMiddleManRx
	{
		IMiddleManRxMessage IMiddleManRx.StartWaitOnQueue()
		{
			return (IMiddleManRxMessage)StartWaitOnQueue();
		}
	}

	public class MiddleManRxRecoveryClass : LANDETRO.ML.MiddleMan.MiddleManRxRecoveryClass, IMiddleManRxRecovery
	{
		IMiddleManRxMessage IMiddleManRxRecovery.GetNext()
		{
			return (IMiddleManRxMessage)GetNext();
		}
	}

	public class MiddleManTxClass : LANDETRO.ML.MiddleMan.MiddleManTxClass, IMiddleManTx
	{
	}
}
