using System;

namespace MEC.Configuration.Base
{
    public enum ImportStatus { 
        Idle,
        Progress,
        Failed,
        InvalidFileType,
        Done,
        FileNotFound
    }
}
