using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Contracts
{
    /// <summary>Finds out whether a prerequisite is on the machine.</summary>
    public interface IDependencyDetector
    {
        bool CanEvaluate(IContainer container);
        bool Evaluate(IContainer container);
        bool CanResolve { get; set; }
        void Resolve(IContainer container);
    }

    /// <summary>A condition under which a detection applies, joined to the others by its operand.</summary>
    public interface IDependencyDetectionCondition
    {
        bool RequirementMet(IContainer container);
        EvaluationOperator Operand { get; set; }
    }

    /// <summary>Installs a prerequisite.</summary>
    public interface IDependencyInstallCommand
    {
        bool Run(ProductDependency pd);
        bool RebootRequired { get; }
    }
}
