using System;
using Evvavan.Dependencies;
using Evvavan.Model.Extensions;
using Evvavan.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using log4net;
using SharpRaven;
using Xunit;

namespace Evvavan.Tests
{
    public class StartTests
    {
        [Fact]
        public void Locator_registers_the_services_and_the_view_models_the_windows_bind_to()
        {
            var locator = TestEnvironment.Locator;
            Assert.IsType<ApplicationConfigurator>(SimpleIoc.Default.GetInstance<IApplicationConfigurator>());
            Assert.IsType<DbManager>(SimpleIoc.Default.GetInstance<IDbManager>());
            Assert.IsType<ProjectManager>(SimpleIoc.Default.GetInstance<IProjectManager>());
            Assert.IsType<LingManager>(SimpleIoc.Default.GetInstance<ILingManager>());
            Assert.IsType<ApplicationUpdater>(SimpleIoc.Default.GetInstance<IApplicationUpdater>());
            Assert.IsType<HtmlPdfGenerator>(SimpleIoc.Default.GetInstance<IHtmlPdfGenerator>());
            Assert.IsType<AreaCalculator>(SimpleIoc.Default.GetInstance<IAreaCalculator>());
            Assert.IsType<ProductSelector>(SimpleIoc.Default.GetInstance<IProductSelector>());
            Assert.NotNull(SimpleIoc.Default.GetInstance<RavenClient>());

            Assert.NotNull(locator.Settings);
            Assert.NotNull(locator.Activation);
            // TrialViewModel has a property of a WPF window type and cannot load here.
            Assert.True(SimpleIoc.Default.IsRegistered<TrialViewModel>());
            Assert.NotNull(locator.Update);
            Assert.NotNull(locator.IfcCompare3d);
            Assert.NotNull(locator.Main);
            // Each import window gets a fresh item.
            Assert.NotSame(locator.Import, locator.Import);
        }

        [Fact]
        public void Error_report_is_false_when_sending_fails()
        {
            // The locator registers the RavenClient with App.config's DSN, whose host cannot be
            // reached here.
            _ = TestEnvironment.Locator;
            var logger = LogManager.GetLogger(nameof(StartTests));

            Assert.False(logger.LogExceptionSentry(new InvalidOperationException("test report")));
        }
    }
}
