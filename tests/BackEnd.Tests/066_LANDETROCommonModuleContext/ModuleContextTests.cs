using System.IO;
using LANDETRO.Common.ModuleContext;
using Xunit;

namespace BackEnd.Tests.ModuleContext
{
	public class ModuleContextTests
	{
		// The quarantine store creates a context, initializes it with its tracer type and keeps
		// its folders in it as properties.
		[Fact]
		public void ContextHoldsModuleFolderAndProps()
		{
			IMcx mcx = new McxImpl("QSS");
			Assert.Equal(MRESULT.MCX_OK, mcx.initContext(TRACERTYPE.TRACER_DEBUG));

			object dir;
			mcx.getProp(McxSchema.MCXPROP_MODULEDIR, out dir);
			Assert.Equal(Path.GetDirectoryName(typeof(McxImpl).Assembly.Location), dir);

			mcx.setProp("http://mcx_prop/qss/rawdatadir", "/q/raw");
			object raw, missing;
			mcx.getProp("http://mcx_prop/qss/rawdatadir", out raw);
			mcx.getProp("http://mcx_prop/qss/none", out missing);
			Assert.Equal("/q/raw", raw);
			Assert.Null(missing);

			mcx.logDebugInfo("info");
			Assert.Equal(MRESULT.MCX_OK, mcx.uninitContext());
		}

		// A quarantine store that restarts initializes its context again and updates its folders.
		[Fact]
		public void SecondInitAndSetPropUpdateTheValue()
		{
			IMcx mcx = new McxImpl("QSS");
			Assert.Equal(MRESULT.MCX_OK, mcx.initContext(TRACERTYPE.TRACER_DEBUG));
			Assert.Equal(MRESULT.MCX_OK, mcx.initContext(TRACERTYPE.TRACER_DEBUG));

			mcx.setProp("http://mcx_prop/qss/rawdatadir", "/q/raw");
			mcx.setProp("http://mcx_prop/qss/rawdatadir", "/q/raw2");
			object raw;
			mcx.getProp("http://mcx_prop/qss/rawdatadir", out raw);
			Assert.Equal("/q/raw2", raw);
		}
	}
}
