/*
 * Names the two ways a failed eligibility check can be handled.
 */
namespace Evvavan.Model.Ling
{
    public enum EligibilityAction
    {
        SilentFail,
        ModalFail
    }
}
