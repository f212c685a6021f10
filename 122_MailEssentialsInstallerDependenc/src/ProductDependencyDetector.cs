/*
 * Base for dependency detectors. Subclasses implement Evaluate, while CanEvaluate folds the
 * serialized condition list into one yes or no that decides whether Evaluate should run at all.
 * The folded answer is cached on the instance after the first call.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies
{
    public abstract class ProductDependencyDetector : IDependencyDetector
    {
        private bool _evalConditionsProcessed;
        private bool _evalConditionsResult;

        /// <summary>
        /// CanResolve starts false and is not serialized, and Resolve does nothing unless a
        /// subclass overrides it.
        /// </summary>
        protected ProductDependencyDetector()
        {
            CanResolve = false;
        }

        [XmlArray("Conditions")]
        public List<ConditionBase> EvaluationConditions
        {
            get { return _evaluationConditions; }
            set { _evaluationConditions = value; }
        }

        /// <summary>
        /// Conditions combine strictly left to right with no grouping: And results are ANDed into
        /// the running value, Or results are ORed into it, and Not inverts that condition's own
        /// result. An empty list gives true. Example: [And A=true, Or B=false, And C=false] gives
        /// true, then true, then false.
        /// </summary>
        public virtual bool CanEvaluate(IContainer container)
        {
            // The cache ignores the container, so a later call with a different container still
            // returns the first answer.
            if (_evalConditionsProcessed)
            {
                return _evalConditionsResult;
            }

            bool all = true;
            bool first = true;
            foreach (ConditionBase condition in EvaluationConditions)
            {
                // And is tested first, so a condition carrying both And and Or acts as And. A
                // condition carrying neither is ignored, yet it still uses up the first position.
                if (condition.Operand.HasFlag(EvaluationOperator.And))
                {
                    if (condition.Operand.HasFlag(EvaluationOperator.Not))
                    {
                        all &= !condition.RequirementMet(container);
                    }
                    else
                    {
                        all &= condition.RequirementMet(container);
                    }
                }
                else if (condition.Operand.HasFlag(EvaluationOperator.Or))
                {
                    // When the first condition is Or, the starting true is reset so that first Or
                    // cannot pass on its own: [Or A=false, Or B=false] gives false.
                    if (first)
                    {
                        all = false;
                    }
                    if (condition.Operand.HasFlag(EvaluationOperator.Not))
                    {
                        all |= !condition.RequirementMet(container);
                    }
                    else
                    {
                        all |= condition.RequirementMet(container);
                    }
                }
                first = false;
            }

            _evalConditionsResult = all;
            _evalConditionsProcessed = true;

            return _evalConditionsResult;
        }

        [XmlIgnore]
        public bool CanResolve { get; set; }

        public virtual void Resolve(IContainer container)
        {
        }

        public abstract bool Evaluate(IContainer container);
        private EvaluationOperator _nextConditionOp = EvaluationOperator.And;
        private List<ConditionBase> _evaluationConditions = new List<ConditionBase>();
    }
}
