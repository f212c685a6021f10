/*
 * Base type for serializable conditions that decide whether a detector runs. Subclasses answer
 * RequirementMet, and Operand tells ProductDependencyDetector.CanEvaluate how to combine that
 * answer with the earlier ones.
 */
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;
using IContainer = MailEssentials.Utilities.Composition.IContainer;

namespace MailEssentials.Installer.Dependencies
{
    [XmlType("Condition")]
    public abstract class ConditionBase : IDependencyDetectionCondition
    {
        public abstract bool RequirementMet(IContainer container);


        /// <summary>
        /// Stored as an XML attribute; its And, Or and Not flags are tested with HasFlag.
        /// </summary>
        [XmlAttribute]
        public EvaluationOperator Operand { get; set; }
    }
}
