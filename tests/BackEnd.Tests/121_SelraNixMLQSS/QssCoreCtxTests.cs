using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.QuarantineStore
{
	/// <summary>The core services the store server (121) hands its source-ID plug-ins.</summary>
	public class QssCoreCtxTests
	{
		[Fact]
		public void APlugInRaisesTheStoreChangeEventThroughTheContext()
		{
			QuarantineStoreServices qss = new QuarantineStoreServices();
			int raised = 0;
			qss.QssEventDelta += () => raised++;
			IQssCoreCtx ctx = new QssCoreCtx(null, null, new QssEventManager(null, qss), null, null, null, null);

			ctx.QssEventManager.TriggerQssEventDelta();

			Assert.Equal(1, raised);
		}
	}
}
