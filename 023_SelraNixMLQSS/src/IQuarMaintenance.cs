namespace SelraNix.ML.QSS {
    public enum JOB {
        JOBDBCOMPACT = 0x00,
    }

    //! This interface is used to perform maintenance operations on the quarantine
    //! internal state and on its store.
    public interface IQuarMaintenance {
        //! Perform a maintenance job
        QSSRESULT quarPerformJob(JOB jobId);
    }
}
