using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MEC.ConfigurationServices;
using Xunit;

namespace BackEnd.Tests.ExInfoStore
{
	/// <summary>The scan's settings (Settings.RetrieveSettings, run at each schedule check) over a configuration service that answers by member name.</summary>
	public class StoreScanSettingsTests
	{
		class Fake : RealProxy
		{
			readonly Func<string, object> answer;
			Fake(Type type, Func<string, object> answer) : base(type) { this.answer = answer; }
			internal static T Of<T>(Func<string, object> answer) { return (T)new Fake(typeof(T), answer).GetTransparentProxy(); }
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				try { return new ReturnMessage(answer(call.MethodName), null, 0, call.LogicalCallContext, call); }
				catch (Exception e) { return new ReturnMessage(e, call); }
			}
		}

		[Fact]
		public void ARuleThatCouldNotBeReadIsReadAgainAtTheNextCheck()
		{
			Type settings = Assembly.LoadFrom(Path.Combine(AttendantService.AttendantServiceTests.Root, "bin", "MEC.ExInfoStore.Scan.dll")).GetType("MEC.ExInfoStore.Settings", true);
			BindingFlags all = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			IRule rule = Fake.Of<IRule>(m => m == "GetValueEx" ? Fake.Of<IRuleValueList>(n => n == "get_Count" ? (object)0 : null) : 1);
			int reads = 0;
			settings.GetField("CONFIG_SERVICE", all).SetValue(null, Fake.Of<IRuleDb>(m => m == "GetDBValue" ? 7 : ++reads == 1 ? throw new IOException("rules database busy") : rule));
			object instance = Activator.CreateInstance(settings, true);

			settings.GetMethod("RetrieveSettings", all).Invoke(instance, null);
			settings.GetMethod("RetrieveSettings", all).Invoke(instance, null); // same update number as the failed read

			object load = settings.GetProperty("Load", all).GetValue(instance);
			Assert.True((bool)load.GetType().GetProperty("IsEnabled", all).GetValue(load));
		}
	}
}
