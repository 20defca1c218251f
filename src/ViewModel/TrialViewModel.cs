/*
 * Fills the trial and licensing window from the last license check: the constructor takes
 * ILingManager from the MVVM Light container, and Initialize maps its LastActivationResult to a
 * title, button captions, a description and visibility flags. Each text and flag setter raises
 * PropertyChanged so bound controls refresh. AllowClosing and AllowActivationWindow are plain
 * getters over fields set only in Initialize. Initialize runs once, in the constructor, so a later
 * change in the manager's result shows only in a new instance.
 */
using Evvavan.Dependencies;
using Evvavan.Model;
using Evvavan.Model.Ling;
using Evvavan.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Evvavan.Resources;

namespace Evvavan.ViewModel
{
    public class TrialViewModel : ViewModelBase
    {
        public TrialWindow View { get; set; }

        /// <summary>
        /// Reads the manager live on each call and yields false when no manager was resolved.
        /// </summary>
        public bool IsActivated => lingManager?.IsActivated ?? false;

        public bool AllowClosing => allowClosing;

        public bool AllowActivationWindow => allowActivationWindow;

        public string MainTitle
        {
            get { return mainTitle; }
            // Stores the title upper-cased, so "Trial" becomes "TRIAL"; a null value stays null
            // through the ?. call and the change is still announced.
            set { mainTitle = value?.ToUpper (); RaisePropertyChanged(nameof(MainTitle)); }
        }

        public string TrialDescription
        {
            get { return trialDescription; }
            set { trialDescription = value; RaisePropertyChanged(nameof(TrialDescription)); }
        }

        public string AddLicenseKeyTitle
        {
            get { return addLicenseKeyTitle; }
            set { addLicenseKeyTitle = value; RaisePropertyChanged(nameof(AddLicenseKeyTitle)); }
        }

        public string BuyLicenseKeyTitle
        {
            get { return buyLicenseKeyTitle; }
            set { buyLicenseKeyTitle = value; RaisePropertyChanged(nameof(BuyLicenseKeyTitle)); }
        }

        public bool TrialDescriptionVisible
        {
            get { return trialDescriptionVisible; }
            set { trialDescriptionVisible = value; RaisePropertyChanged(nameof(TrialDescriptionVisible)); }
        }

        public bool AddLicenseKeyVisible
        {
            get { return addLicenseKeyVisible; }
            set { addLicenseKeyVisible = value; RaisePropertyChanged(nameof(AddLicenseKeyVisible)); }
        }

        public bool BuyLicenseKeyVisible
        {
            get { return buyLicenseKeyVisible; }
            set { buyLicenseKeyVisible = value; RaisePropertyChanged(nameof(BuyLicenseKeyVisible)); }
        }

        ILingManager lingManager;
        bool trialDescriptionVisible;
        bool addLicenseKeyVisible;
        bool buyLicenseKeyVisible;
        string mainTitle;
        string trialDescription;
        string addLicenseKeyTitle;
        string buyLicenseKeyTitle;
        /// <summary>
        /// The closing and activation permissions have no setters or change notification;
        /// Initialize fixes them before any binding can read them.
        /// </summary>
        bool allowClosing;
        bool allowActivationWindow;

        public TrialViewModel()
        {
            lingManager = SimpleIoc.Default.GetInstance<ILingManager>();

            Initialize();
        }

        /// <summary>
        /// Each branch sets what the window shows for one group of results; besides texts, the
        /// branches differ in whether the window may close and whether the activation window may be
        /// opened.
        /// </summary>
        void Initialize()
        {
            switch(lingManager.LastActivationResult)
            {
                // Expired trial: both license buttons and the description are shown, the window
                // cannot be closed, but activation is still offered.
                case LicenseValidationResult.TrialExpired:
                    MainTitle = lang.TrialWindowMainTitleExpired;
                    AddLicenseKeyTitle = lang.TrialWindowHaveLicenseKey;
                    BuyLicenseKeyTitle = lang.TrialWindowBuyLicenseKey;
                    AddLicenseKeyVisible = true;
                    BuyLicenseKeyVisible = true;
                    TrialDescriptionVisible = true;
                    TrialDescription = lang.TrialWindowTrialExpired;
                    allowClosing = false;
                    allowActivationWindow = true;
                    break;

                // An ended subscription uses the same layout as an expired trial, with captions
                // asking for a new key.
                case LicenseValidationResult.LicenseExpired:
                    MainTitle = lang.TrialWindowMainTitleSubscriptionEnded;
                    AddLicenseKeyTitle = lang.TrialWindowHaveNewLicenseKey;
                    BuyLicenseKeyTitle = lang.TrialWindowBuyNewLicenseKey;
                    AddLicenseKeyVisible = true;
                    BuyLicenseKeyVisible = true;
                    TrialDescriptionVisible = true;
                    TrialDescription = lang.ActivationActivationLicenseExpired;
                    allowClosing = false;
                    allowActivationWindow = true;
                    break;

                // A blocked license shows only the add button, captioned for login; the buy button
                // is hidden and its caption stays null, and neither closing nor the activation
                // window is allowed.
                case LicenseValidationResult.Blocked:
                    MainTitle = lang.TrialWindowMainTitleBlocked;
                    AddLicenseKeyTitle = lang.TrialWindowLogin;
                    AddLicenseKeyVisible = true;
                    BuyLicenseKeyVisible = false;
                    TrialDescriptionVisible = true;
                    TrialDescription = lang.TrialWindowLicenseBlocked;
                    allowClosing = false;
                    allowActivationWindow = false;
                    break;

                // These seven failures share one layout and lock the window open while still
                // offering activation; the nested switch below only picks the description.
                case LicenseValidationResult.PrettifiedLicenseValidationFailed:
                case LicenseValidationResult.DecryptionFailed:
                case LicenseValidationResult.SecretValidationFailed:
                case LicenseValidationResult.InvalidLicense:
                case LicenseValidationResult.TooManyActivations:
                case LicenseValidationResult.TransferNeeded:
                case LicenseValidationResult.ColdStartExceeded:
                    MainTitle = lang.TrialWindowMainTitleError;
                    AddLicenseKeyTitle = lang.TrialWindowHaveLicenseKey;
                    BuyLicenseKeyTitle = lang.TrialWindowBuyLicenseKey;
                    AddLicenseKeyVisible = true;
                    BuyLicenseKeyVisible = true;
                    TrialDescriptionVisible = true;
                    allowClosing = false;
                    allowActivationWindow = true;

                    // Decryption, invalid license, prettified validation and secret validation
                    // failures all map to the same invalid-license text, while cold-start,
                    // transfer and too-many-activation results each get their own message.
                    switch(lingManager.LastActivationResult)
                    {
                        case LicenseValidationResult.DecryptionFailed:
                            TrialDescription = lang.ActivationActivationInvalidLicense;
                        break;

                        case LicenseValidationResult.InvalidLicense:
                            TrialDescription = lang.ActivationActivationInvalidLicense;
                            break;

                        case LicenseValidationResult.PrettifiedLicenseValidationFailed:
                            TrialDescription = lang.ActivationActivationInvalidLicense;
                            break;

                        case LicenseValidationResult.SecretValidationFailed:
                            TrialDescription = lang.ActivationActivationInvalidLicense;
                            break;

                        case LicenseValidationResult.ColdStartExceeded:
                            TrialDescription = lang.ActivationActivationColdStartExceeded;
                            break;

                        case LicenseValidationResult.TransferNeeded:
                            TrialDescription = lang.ActivationActivationTransferNeeded;
                            break;

                        case LicenseValidationResult.TooManyActivations:
                            TrialDescription = lang.ActivationActivationTooManyActivations;
                            break;

                        default:
                            TrialDescriptionVisible = false;
                            break;
                    }
                    break;

                // Any result not listed above lands here and shows the normal trial text; this is
                // the only branch that lets the window be closed.
                default:
                    MainTitle = lang.TrialWindowMainTitleTrial;
                    AddLicenseKeyTitle = lang.TrialWindowHaveLicenseKey;
                    BuyLicenseKeyTitle = lang.TrialWindowBuyLicenseKey;
                    TrialDescription = lang.TrialWindowTrialDescription;
                    AddLicenseKeyVisible = true;
                    BuyLicenseKeyVisible = true;
                    TrialDescriptionVisible = true;
                    allowClosing = true;
                    allowActivationWindow = true;
                    break;
            }
        }
    }
}
