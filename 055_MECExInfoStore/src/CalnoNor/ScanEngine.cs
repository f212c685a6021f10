// The scan engine's coclass as the embedded interop names it (new ScanEngine()): the native engine is
// the stand-in stubs/GFISCANSLib, whose COM signatures take the context and flags by ref.
namespace CalnoNor
{
    using System.Runtime.InteropServices.ComTypes;

    public class ScanEngine : IScanEngine
    {
        readonly GFISCANSLib.ScanEngineClass engine = new GFISCANSLib.ScanEngineClass();

        public void Init(IPropertyBag pBag, out uint pContext)
        {
            pContext = 0;
            engine.Init(pBag, ref pContext);
        }

        public void Uninit(IPropertyBag pBag, uint ulContext)
        {
            engine.Uninit(pBag, ulContext);
        }

        public void Scan(IStream pProperties, IStream pRawData, uint ulContext, out uint pFlags)
        {
            pFlags = 0;
            engine.Scan(pProperties, pRawData, ulContext, ref pFlags);
        }
    }
}
