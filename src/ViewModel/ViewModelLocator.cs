using System.Configuration;
using CommonServiceLocator;
using Evvavan.Dependencies;
using Evvavan.Dependencies.Mock;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using SharpRaven;

namespace Evvavan.ViewModel
{
    /// <summary>
    /// The application resource "Locator": registers the services every class resolves from
    /// SimpleIoc.Default and hands the windows their view models. Constructing it again keeps the
    /// registrations (and instances) already made.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            Register<IApplicationConfigurator, ApplicationConfigurator>();
            Register<IDbManager, DbManager>();
            Register<IProjectManager, ProjectManager>();
            Register<ILingManager, LingManager>();
            if (ViewModelBase.IsInDesignModeStatic)
                Register<IApplicationUpdater, MockApplicationUpdater>();
            else
                Register<IApplicationUpdater, ApplicationUpdater>();
            Register<IHtmlPdfGenerator, HtmlPdfGenerator>();
            Register<IAreaCalculator, AreaCalculator>();
            Register<IProductSelector, ProductSelector>();
            // Made on first use, so a missing or bad DSN only fails the error report itself.
            if (!SimpleIoc.Default.IsRegistered<RavenClient>())
                SimpleIoc.Default.Register(() => new RavenClient(ConfigurationManager.AppSettings["errorReportDsn"]));

            Register<MainViewModel, MainViewModel>();
            Register<SettingsViewModel, SettingsViewModel>();
            Register<ImportViewModel, ImportViewModel>();
            Register<ActivationViewModel, ActivationViewModel>();
            Register<TrialViewModel, TrialViewModel>();
            Register<UpdateViewModel, UpdateViewModel>();
            Register<IfcCompare3dViewModel, IfcCompare3dViewModel>();
            Register<AreaCalculationViewModel, AreaCalculationViewModel>();

            // On first start MainViewModel makes the default configuration (in the system's
            // language), which the settings window and the autosave check expect.
            if (!ViewModelBase.IsInDesignModeStatic)
                _ = Main.Configuration;
        }

        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

        /// <summary>
        /// A fresh one per settings window, so it shows the saved name and language.
        /// </summary>
        public SettingsViewModel Settings => SimpleIoc.Default.GetInstanceWithoutCaching<SettingsViewModel>();

        /// <summary>
        /// A fresh one per import window, since it keeps the item being imported.
        /// </summary>
        public ImportViewModel Import => SimpleIoc.Default.GetInstanceWithoutCaching<ImportViewModel>();

        public ActivationViewModel Activation => ServiceLocator.Current.GetInstance<ActivationViewModel>();

        public TrialViewModel Trial => ServiceLocator.Current.GetInstance<TrialViewModel>();

        public UpdateViewModel Update => ServiceLocator.Current.GetInstance<UpdateViewModel>();

        public IfcCompare3dViewModel IfcCompare3d => ServiceLocator.Current.GetInstance<IfcCompare3dViewModel>();

        public AreaCalculationViewModel AreaCalculation => ServiceLocator.Current.GetInstance<AreaCalculationViewModel>();

        private static void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            if (!SimpleIoc.Default.IsRegistered<TInterface>())
                SimpleIoc.Default.Register<TInterface, TClass>();
        }
    }
}
