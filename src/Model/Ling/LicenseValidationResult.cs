namespace Evvavan.Model.Ling
{
    /// <summary>
    /// Outcome of a licence activation or validation; only Valid counts as success.
    /// </summary>
    public enum LicenseValidationResult
    {
        // Summary:
        //     License is valid.
        Valid,
        //
        // Summary:
        //     Validation of the prettified key failed, likely human error.
        PrettifiedLicenseValidationFailed,
        //
        // Summary:
        //     License can not be decrypted.
        DecryptionFailed,
        //
        // Summary:
        //     The license does not contain the correct application specific key.
        SecretValidationFailed,
        //
        // Summary:
        //     License has expired.
        LicenseExpired,
        //
        // Summary:
        //     There was an unexpected error validating the license.
        UnexpectedError,
        //
        // Summary:
        //     The license is invalid.
        InvalidLicense,
        //
        // Summary:
        //     Too many activations.
        TooManyActivations,
        //
        // Summary:
        //     Transfer needed.
        TransferNeeded,
        //
        // Summary:
        //     Cold start period has passed.
        ColdStartExceeded,
        //
        // Summary:
        //     Trial license has expired already
        TrialExpired,
        //
        // Summary:
        //     License is blocked.
        Blocked,
    }
}
