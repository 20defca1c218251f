/*
 * Lists the two criteria that an eligibility check can be based on.
 */
namespace Evvavan.Model.Ling
{
    public enum EligibilityCriteria
    {
        ProjectItemCount,
        Activated
    }
}
