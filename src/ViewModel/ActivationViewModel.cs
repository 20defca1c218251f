/*
 * Binds an activation form to the license manager resolved from the IoC container. The typed key
 * is normalised, copied into the manager, syntax-checked and activated. Status text, brush and
 * enabled state are then refreshed through change notifications. When activation ends with
 * TransferNeeded, a Yes/No/Cancel dialog lets the user request a transfer. Cancel only sends a
 * close-initiated notification and leaves the closing to its listeners. ActivationKey and
 * IsActivated read straight through to the manager and hold no state here.
 */
using Evvavan.Model;
using Evvavan.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows.Media;
using Evvavan.Dependencies;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Evvavan.Model.Ling;
using Evvavan.Model.Extensions;
using Xceed.Wpf.Toolkit;

namespace Evvavan.ViewModel
{
	public class ActivationViewModel : ViewModelBase
	{
		private string licenseKey;
		private string activationStatus;

		private ILingManager lingManager;

        private log4net.ILog logger;

		/// <summary>
		/// True while ActivationLogic runs; together with IsActivated it decides ControlsEnabled.
		/// </summary>
		private bool activationInProgress;

		public string ActivationKey
		{
			get
			{
				return lingManager.LicenseKey;
			}
			set
			{
				lingManager.LicenseKey = value;
			}
		}

		public string LicenseKey
		{
			get
			{
				return licenseKey;
			}
			set
			{
				// Upper-cases and then trims, so " ab-12 " is stored as "AB-12".
				licenseKey = value.ToUpper().Trim();
				RaisePropertyChanged("LicenseKey");
			}
		}

		public string ActivationStatus
		{
			get
			{
				return activationStatus;
			}
			set
			{
				activationStatus = value;
				RaisePropertyChanged("ActivationStatus");
			}
		}

		public RelayCommand Activate { get; set; }
		public RelayCommand Cancel { get; set; }

		public bool IsActivated
		{
			get
			{
				return lingManager.IsActivated;
			}
		}

		public bool ControlsEnabled
		{
			get
			{
				// Becomes false as soon as the manager reports activation, so the form stays
				// locked after a success.
				return !activationInProgress && !IsActivated;
			}
		}

		public ActivationViewModel()
		{
			lingManager = SimpleIoc.Default.GetInstance<ILingManager>();

			logger = log4net.LogManager.GetLogger("ActivationViewModel");

			this.RegisterCommands();

            // Status starts empty unless the manager is already activated when the view model is
            // built.
            this.ActivationStatus = IsActivated ? lang.ActivationAlreadyActivated : string.Empty;
        }

        private void RegisterCommands()
		{
			Cancel = new RelayCommand(() =>
			{
				Messenger.Default.Send(new NotificationMessage(this, MessagingConstants.ActivationWindowCloseInitiated));
			});

			Activate = new RelayCommand(() =>
			{
				this.ActivationLogic();
			});
        }

		private void ActivationLogic()
		{
			// The manager's syntax check and Activate take no key argument, so the normalised key
			// has to be copied into the manager first.
			this.ActivationKey = this.LicenseKey;
			RaisePropertyChanged("ActivationKey");

			ActivationStatus = lang.ActivationActivating;

			activationInProgress = true;
			RaisePropertyChanged("ControlsEnabled");

			// A bad key returns here before any activation is attempted, so it resets the
			// in-progress flag and refreshes the bindings itself.
			if (!CheckKeySyntax())
			{
				activationInProgress = false;
				ActivationStatus = lang.ActivationInvalidSyntax;
				RaisePropertyChanged("IsActivated");
				RaisePropertyChanged("ControlsEnabled");
				RaisePropertyChanged("ActivationStatusBrush");
				return;
			}

			lingManager.Activate(true);

			if (IsActivated)
				ActivationStatus = lang.ActivationActivationSuccessful;
			else
			{
				if (lingManager.LastActivationResult == LicenseValidationResult.TransferNeeded)
				{
					this.Dispatch(() =>
					{
						// The dialog defaults to Cancel. Yes calls Transfer and checks IsActivated
						// again. No and Cancel both report failure.
						var dialogResult = MessageBox.Show(lang.ActivationActivationTransferDesc, lang.ActivationActivationTransfer, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Cancel);
						switch (dialogResult)
						{
							case System.Windows.MessageBoxResult.Yes:
								lingManager.Transfer();

								if (IsActivated)
								{
									RaisePropertyChanged("IsActivated");
									RaisePropertyChanged("ControlsEnabled");
									RaisePropertyChanged("ActivationStatusBrush");
									ActivationStatus = lang.ActivationActivationSuccessful;
								}
								else
								{
									RaisePropertyChanged("IsActivated");
									RaisePropertyChanged("ControlsEnabled");
									RaisePropertyChanged("ActivationStatusBrush");
									ActivationStatus = lang.ActivationActivationFailed;
								}

								break;
							case System.Windows.MessageBoxResult.No:
							case System.Windows.MessageBoxResult.Cancel:
								RaisePropertyChanged("IsActivated");
								RaisePropertyChanged("ControlsEnabled");
								RaisePropertyChanged("ActivationStatusBrush");
								ActivationStatus = lang.ActivationActivationFailed;
								break;
						}
					});
				}
				else
				{
					ActivationStatus = lang.ActivationActivationFailed;
				}
			}

			// Reached after both success and failure, but not after a syntax error. Clears the
			// flag and refreshes every dependent binding.
			activationInProgress = false;
			RaisePropertyChanged("IsActivated");
			RaisePropertyChanged("ControlsEnabled");
			RaisePropertyChanged("ActivationStatusBrush");
		}

		private bool CheckKeySyntax()
		{
			return lingManager.CheckLicenseKeySyntax();
		}

		/// <summary>
		/// Computed on each read, so it changes only when ActivationStatusBrush is raised after
		/// IsActivated changes. Failure texts therefore show in red and success in black.
		/// </summary>
		public Brush ActivationStatusBrush
		{
			get
			{
				if (IsActivated)
					return System.Windows.Media.Brushes.Black;

				return System.Windows.Media.Brushes.Red;
			}
		}
	}
}
