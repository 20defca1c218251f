using System;
using System.IO;
using System.Linq;
using Evvavan.Dependencies;
using Evvavan.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xunit;

// The tests share SimpleIoc.Default, Messenger.Default, the settings and the licence files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// .NET Framework 4.8 lacks this attribute; the compiler only needs one by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Evvavan.Tests
{
    /// <summary>
    /// Gives the tests an AppData of their own before any code reads it: under Mono
    /// ApplicationData follows XDG_CONFIG_HOME and LocalApplicationData (user.config) XDG_DATA_HOME.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string AppData { get; private set; }

        /// <summary>
        /// The folder where LingManager keeps its trial and activation files (App.config's log
        /// folder; only the log appender that App.OnStartup configures creates it).
        /// </summary>
        public static string EvvaVanFolder => Path.Combine(AppData, "EvvaVan");

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            var root = Path.Combine(Path.GetTempPath(), "evvavan-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Directory.CreateDirectory(EvvaVanFolder);
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                try { Directory.Delete(root, true); } catch (IOException) { }
            };
        }

        private static readonly Lazy<ViewModelLocator> locator = new Lazy<ViewModelLocator>(Start);

        /// <summary>
        /// Built once, as App.OnStartup builds it.
        /// </summary>
        public static ViewModelLocator Locator => locator.Value;

        private static ViewModelLocator Start()
        {
            var started = new ViewModelLocator();
            var configurator = SimpleIoc.Default.GetInstance<IApplicationConfigurator>();
            if (string.IsNullOrEmpty(configurator.Settings.UserId))
            {
                configurator.Edit(settings => settings.UserId = Guid.NewGuid().ToString());
            }
            // The tests play the windows' part; Main's own handlers would reach the dispatcher.
            Messenger.Default.Unregister(started.Main);
            return started;
        }

        public static T Get<T>() where T : class
        {
            _ = Locator;
            return SimpleIoc.Default.GetInstance<T>();
        }

        public static string DataFile(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);

        /// <summary>
        /// Opens a model the way MainViewModel.OpenIfcLogic does.
        /// </summary>
        public static IfcStore Open(string path) => IfcStore.Open(path, null, null, null, Xbim.IO.Esent.XbimDBAccess.ReadWrite);

        public static IfcStore OpenData(string name) => Open(DataFile(name));

        public static T Product<T>(this IfcStore model, string globalId) where T : IIfcRoot
        {
            return model.Instances.OfType<T>().Single(p => p.GlobalId.ToString() == globalId);
        }

        public static string Id(this Xbim.Common.IPersistEntity entity) => (entity as IIfcRoot)?.GlobalId.ToString();

        public static string TempFile(string extension) => Path.Combine(AppData, Guid.NewGuid().ToString("N") + extension);
    }

    /// <summary>
    /// GlobalIds of the test house (Data/house-v1.ifc and house-v2.ifc).
    /// </summary>
    internal static class House
    {
        public const string Project = "0YvctVUKr0kugbFTf53O9L";
        public const string Site = "1cwlDi_hLEvPsClAelBNnz";
        public const string Building = "2FCZDorxHDEP7BLv20Ho$S";
        public const string GroundFloor = "0bMY$qFTrFEPYXbIcdEN3u";
        public const string Attic = "3eRKTeRpT1gQ0bhxUFYVgK";
        public const string FloorSlab = "3vB2YO$MX4xv5uvqKGEDsI";
        /// <summary>Quantities GrossSideArea 12 and NetSideArea 10.5; FireRating F30 in v1, F90 in v2.</summary>
        public const string SouthWall = "1TMPs6v0r7fgcdI3kOUgkD";
        /// <summary>Property GrossArea 8.25.</summary>
        public const string EastWall = "0KNuXF1sj2Z8S1u$4PqKc9";
        /// <summary>Only in v1.</summary>
        public const string InnerWall = "2pX4lNBHz0ruQ7Jh5sWEoa";
        /// <summary>OverallHeight 1200, OverallWidth 1000 (mm).</summary>
        public const string Window = "1jAEcNhYf5Ce9Jn$WrVmQ0";
        /// <summary>Properties Width 900 and Height 2100 (mm).</summary>
        public const string Door = "3Zu5Bv0LOHrPC10026FoQQ";
        public const string RoofSlab = "0GbvNYBfb7$fbzeBTuSDkE";
        /// <summary>Only in v2, where the roof slab is also its part.</summary>
        public const string Roof = "2hQp3FWpv1Tw4Fm_GvOyI1";
    }
}
