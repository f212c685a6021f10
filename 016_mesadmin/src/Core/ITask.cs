/*
 * Declares the one-method contract that task classes implement to run.
 */
namespace mesadmin.Core
{
    public interface ITask
    {
        void Execute();
    }
}
