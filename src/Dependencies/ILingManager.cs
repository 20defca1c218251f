/*
 * Contract for gating features through eligibility checks, raising EligibilityFailed when a check
 * fails, and for checking, activating and transferring a license key and its last result.
 */
using System;
using Evvavan.Model.Ling;

namespace Evvavan.Dependencies
{
    public interface ILingManager
    {
        event EventHandler<EligibilityResult> EligibilityFailed;
        bool CheckEligible(Type owningType, string method);

        bool IsActivated { get; }
        LicenseValidationResult LastActivationResult { get; }
        DateTime LastActivationDate { get; }
        string LicenseKey { get; set; }
        bool CheckLicenseKeySyntax();
        void Activate(bool manual = false);
        void Transfer();
    }
}
