using System.Collections.Generic;
using LANDETRO.ML.MiddleMan;
using MEC;
using Xunit;

namespace BackEnd.Tests.MecItem
{
	public class ItemTests
	{
		// Plays the MiddleMan queue's property bag enumerator: pairs in order, then an empty name.
		class BagEnum : IMiddleManPropertyBagEnum
		{
			readonly List<KeyValuePair<string, object>> props;
			int pos;
			public BagEnum(params KeyValuePair<string, object>[] p) { props = new List<KeyValuePair<string, object>>(p); }
			public void Reset() { pos = 0; }
			public void Next(out string name, out object value)
			{
				if (pos < props.Count) { name = props[pos].Key; value = props[pos].Value; pos++; }
				else { name = ""; value = null; }
			}
		}

		static KeyValuePair<string, object> P(string k, object v) => new KeyValuePair<string, object>(k, v);

		// A mail taken from the queue becomes an item; the coordinator then reads its scan result
		// to decide whether the scan failed.
		[Fact]
		public void ItemFromQueueBagGivesScanVerdict()
		{
			var item = new Item(new BagEnum(
				P(ItemSchema.PROPID_ItemSubject, "Invoice"),
				P(ItemSchema.PROPID_ItemScanResult, 25u),
				P(ItemSchema.PROPID_ItemMultiPartType, (uint)ItemSchema.ItemMultiPartType.Uni)));

			Assert.Equal(3, item.Properties.Count);
			Assert.Equal("Invoice", item.GetValue<string>(ItemSchema.PROPID_ItemSubject, null));
			Assert.Equal(ItemScanResult.SCAN_RESULT_CRITICAL, item.GetItemScanResult());
			Assert.True(item.IsFailedScan());

			item.Properties[ItemSchema.PROPID_ItemScanResult] = "10";
			Assert.False(item.IsFailedScan());
		}

		[Fact]
		public void GetValueConvertsNumbersToEnumsAndFallsBackToDefault()
		{
			var item = new Item();
			item.AddProp(ItemSchema.PROPID_ItemScanResult, 20);

			Assert.Equal(ItemScanResult.SCAN_RESULT_FAILED, item.GetValue(ItemSchema.PROPID_ItemScanResult, ItemScanResult.SCAN_RESULT_SUCCESS));
			Assert.Equal(7, item.GetValue(ItemSchema.PROPID_ItemSize, 7));
			Assert.Throws<System.InvalidOperationException>(() => new Item().GetItemScanResult());
		}

		[Theory]
		[InlineData(true, true)]
		[InlineData("True", true)]
		[InlineData("1", true)]
		[InlineData(0, false)]
		[InlineData("X-Pass: yes", false)]
		public void PassThroughQuarantineReadsBoolHeaderOrNumber(object value, bool expected)
		{
			var item = new Item();
			item.AddProp(ItemSchema.PROPID_ItemPassThroughQuarantine, value);
			Assert.Equal(expected, item.IsMs365PassThroughQuarantine());
		}

		[Fact]
		public void AntispamEnvelopeHoldsRecipientsAsSmtpPairs()
		{
			var item = new Item();
			Assert.False(item.TryGetAntispamAction(out _));

			item.AddAntispamSmtpEnvelop("a@x.test", new[] { "b@y.test", "c@y.test" }, "Hi");
			item.SetAntispamAction(4);

			var rcpt = (string[,])item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];
			Assert.Equal("SMTP", rcpt[0, 1]);
			Assert.Equal("c@y.test", rcpt[1, 1]);
			Assert.Equal(new[] { "a@x.test" }, (string[])item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER]);
			Assert.Equal(4, item.GetAntispamAction());
		}
	}
}
