/*
 * Marks a method with an eligibility action, and optionally with a resource key and a criteria
 * with its parameter.
 */
using System;

namespace Evvavan.Model.Ling
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EligibilityAttribute : Attribute
    {
        public EligibilityAction Action { get; set; }
        public EligibilityCriteria Criteria { get; set; }
        public string CriteriaParameter { get; set; }
        public string ResourceKey { get; set; }

        public EligibilityAttribute(EligibilityAction action)
        {
            this.Action = action;
        }

        public EligibilityAttribute(EligibilityAction action, string resourceKey): this(action)
        {
            this.ResourceKey = resourceKey;
        }

        /// <summary>
        /// Chains through the two-argument form to the one-argument form, so Action and ResourceKey
        /// are set before Criteria and CriteriaParameter. With the shorter forms, Criteria keeps
        /// its enum default and CriteriaParameter stays null.
        /// </summary>
        public EligibilityAttribute(EligibilityAction action, EligibilityCriteria criteria, string criteriaParameter, string resourceKey) : this(action, resourceKey)
        {
            this.Criteria = criteria;
            this.CriteriaParameter = criteriaParameter;
        }
    }
}
