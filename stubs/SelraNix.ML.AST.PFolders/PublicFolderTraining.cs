// Stands in for the anti-spam public-folder training services, which read the spam/ham training folders of an Exchange
// server (WebDAV and EWS) and are not in this code. The admin site reaches them over remoting (MasterClass) to test
// the folder settings and to start a scan. There is no Exchange server here: the test fails and a scan finds nothing.
using System;

namespace SelraNix.ML.AST.WdPFolders.Base
{
    /// <summary>The training service's remoting contract, as the COM bridge (086) calls it.</summary>
    public interface IPublicFolderTraining
    {
        bool ScanNow();
        bool TestConfig();
    }
}

namespace SelraNix.ML.AST.WdPFolders
{
    public class PublicFolderTraining : MarshalByRefObject, Base.IPublicFolderTraining
    {
        public bool TestConfig() { return false; }

        public bool ScanNow() { return false; }
    }
}

namespace SelraNix.ML.AST.EWSPFolders
{
    public class PublicFolderTraining : MarshalByRefObject
    {
        public bool TestConfig() { return false; }

        public void ScanNow() { }
    }
}
