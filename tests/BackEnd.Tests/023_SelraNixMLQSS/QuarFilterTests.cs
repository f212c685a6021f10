using System;
using System.Collections;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.QssContracts
{
	public class QuarFilterTests
	{
		// A quarantine view is saved as a filter definition (XML string) and loaded back by the
		// store and the web pages.
		[Fact]
		public void ComplexFilterSurvivesTheFilterDefinition()
		{
			var all = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
			all.FilterDisplayName = "Spam this week";
			all.AutoPurgeEnabled = true;
			all.AutoPurgeInterval = 7;
			all.addCondition(new QuarSimpleFilter("itemsubject", FILTEROPERATORS.CONTAINS, "Rechnung <ü> & \"x\""));
			var inner = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
			inner.addCondition(new QuarSimpleFilter("itemsize", FILTEROPERATORS.GREATEREQUAL, "1024"));
			all.addCondition(inner);
			all.addSortProp(new QuarSortProp("itemquarstoretime", SORTDIRECTION.DSC));
			all.addSortProp(new QuarSortProp("itemsubject", SORTDIRECTION.ASC));

			var def = new QuarFilterDef(Guid.NewGuid().ToString());
			all.SaveToFilterDef(def);
			var back = (QuarComplexFilter)QuarFilterBase.LoadFromFilterDef(def);

			Assert.Equal("Spam this week", back.FilterDisplayName);
			Assert.True(back.AutoPurgeEnabled);
			Assert.Equal(7, back.AutoPurgeInterval);
			Assert.Equal(EXPRESSIONOPERATORS.OR, back.ExpressionOperator);
			var conds = new ArrayList();
			IEnumerator e = back.getConditions();
			while (e.MoveNext()) conds.Add(e.Current);
			Assert.Equal(2, conds.Count);
			var subject = (QuarSimpleFilter)conds[0];
			Assert.Equal(FILTEROPERATORS.CONTAINS, subject.FilterOperator);
			Assert.Equal("Rechnung <ü> & \"x\"", subject.FilterPropValue);
			var nested = (QuarComplexFilter)conds[1];
			Assert.Equal(EXPRESSIONOPERATORS.AND, nested.ExpressionOperator);
			Assert.Equal(2, back.getSortPropCount());
			Assert.Equal(SORTDIRECTION.DSC, back.getSortProp(0).SortDirection);
			Assert.Equal("itemsubject", back.getSortProp(1).SortProp);
		}

		[Fact]
		public void OtherVersionOrUnknownDirectionIsHandled()
		{
			string v2 = "<filter ver=\"2.0\" type=\"simple\"><property name=\"a\"/><operator type=\"equal\"/><value></value></filter>";
			Assert.Throws<Exception>(() => QuarFilterCoDec.GetFilterFromDefString(v2));

			string odd = "<filter ver=\"1.0\" type=\"simple\"><property name=\"a\"/><operator type=\"smaller\"/><value>MQA=</value>" +
				"<sortprops><sortprop direction=\"up\"><property name=\"b\"/></sortprop></sortprops></filter>";
			var f = (QuarSimpleFilter)QuarFilterCoDec.GetFilterFromDefString(odd);
			Assert.Equal(FILTEROPERATORS.SMALLER, f.FilterOperator);
			Assert.Equal("1", f.FilterPropValue);
			Assert.Equal(SORTDIRECTION.ASC, f.getSortProp(0).SortDirection);
		}

		class Store : IQuarantineStore
		{
			public event QssEventDeltaHandler QssEventDelta;
			public int Subscribers => QssEventDelta == null ? 0 : QssEventDelta.GetInvocationList().Length;
			public void Fire() => QssEventDelta?.Invoke();
			public IQuarInput getQuarInput() => null;
			public IQuarManageItem getQuarManageItem() => null;
			public IQuarMaintenance getQuarMaintenance() => null;
			public IQuarFilterManager getQuarFilterManager() => null;
			public MEC.TicketManager.Base.ITicketManager getQuarTicketManager() => null;
			public IQuarAudit getQuarAudit() => null;
		}

		// The proxy relays the store's change event to clients and drops a client that fails.
		[Fact]
		public void EventProxyRelaysDropsFailingClientsAndResubscribes()
		{
			var store = new Store();
			var proxy = new QssEventDeltaProxy();
			int calls = 0;
			proxy.QssEventDelta += () => { throw new InvalidOperationException("client gone"); };
			proxy.QssEventDelta += () => calls++;

			Assert.True(proxy.subscribeToServerEvent(store));
			Assert.False(proxy.subscribeToServerEvent(store));
			store.Fire();
			store.Fire();
			Assert.Equal(2, calls);

			Assert.True(proxy.unsubscribeFromServerEvent());
			Assert.Equal(0, store.Subscribers);
			Assert.False(proxy.unsubscribeFromServerEvent());
			Assert.True(proxy.subscribeToServerEvent(store));
			store.Fire();
			Assert.Equal(3, calls);
		}
	}
}
