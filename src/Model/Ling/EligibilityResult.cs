/*
 * Carries the outcome of an eligibility check for one action, as a flag plus a message.
 */
namespace Evvavan.Model.Ling
{
    public class EligibilityResult
    {
        public EligibilityAction Action { get; set; }
        public bool Result { get; set; }
        public string Message { get; set; }
    }
}
