using System;
using System.IO;
using LANDETRO.ML.MiddleMan;
using MEC;
using MailEssentials.Utilities.NativeWrappers;
using Xunit;

namespace BackEnd.Tests.MecItem
{
	/// <summary>
	/// An item as producers hand it to the MiddleMan queue and a service takes it out again: the
	/// receiver builds its MEC.Item from the received message, under the receive transaction.
	/// </summary>
	public class QueuedItemTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "mm" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		LANDETRO.ML.MiddleMan.IPropertyBag Settings()
		{
			var bag = PropertyBag.CreatePropertyBag();
			object folder = dir, name = "midlayerqueue", recovery = "recovery";
			bag.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref folder);
			bag.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref name);
			bag.Write(ItemSchema.LANDETRO_PROPID_QueueNameRecovery, ref recovery);
			return (LANDETRO.ML.MiddleMan.IPropertyBag)bag;
		}

		[Fact]
		public void SubmittedItemIsReceivedAbortedToFailedAndRecoveredAfterRestart()
		{
			IMiddleManTx tx = new MiddleManTxClass();
			tx.Init(Settings());
			foreach (string id in new[] { "<m1@x>", "<m2@x>" })
			{
				var item = PropertyBag.CreatePropertyBag();
				object messageId = id, size = 1200, to = new[] { "a@corp.com", "b@corp.com" };
				item.Write(ItemSchema.PROPID_ItemMessageId, ref messageId);
				item.Write(ItemSchema.PROPID_ItemSize, ref size);
				item.Write(ItemSchema.PROPID_ItemAddrTo, ref to);
				tx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)item, null);
			}

			IMiddleManRx rx = new MiddleManRxClass();
			rx.Init(Settings());
			IMiddleManRxMessage first = rx.StartWaitOnQueue();
			first.ReceiveTransBegin();
			Item received = new Item((IMiddleManPropertyBagEnum)first);
			Assert.Equal("<m1@x>", received.Properties[ItemSchema.PROPID_ItemMessageId]);
			Assert.Equal(1200, received.Properties[ItemSchema.PROPID_ItemSize]);
			Assert.Equal(new[] { "a@corp.com", "b@corp.com" }, received.Properties[ItemSchema.PROPID_ItemAddrTo]);
			object note = "seen";
			((IMiddleManPropertyBag)first).Write("note", ref note);
			first.ReceiveTransAbort(1);
			Assert.Contains(">seen<", File.ReadAllText(Assert.Single(Directory.GetFiles(dir + "/midlayerqueue.failed"))));

			// the second item is in flight when the service stops; the next start recovers it
			Assert.NotNull(rx.StartWaitOnQueue());
			rx.StopWaitOnQueue();
			Assert.Null(rx.StartWaitOnQueue());
			new MiddleManRxClass().Init(Settings());
			IMiddleManRxRecovery recovery = new MiddleManRxRecoveryClass();
			recovery.Init(Settings());
			recovery.Reset();
			IMiddleManRxMessage again = recovery.GetNext();
			Assert.Equal("<m2@x>", new Item((IMiddleManPropertyBagEnum)again).Properties[ItemSchema.PROPID_ItemMessageId]);
			Assert.Null(recovery.GetNext());
			again.ReceiveTransCommit();
			Assert.Single(Directory.GetFiles(dir, "*.item", SearchOption.AllDirectories));
		}
	}
}
