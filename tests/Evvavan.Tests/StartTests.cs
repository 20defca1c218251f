using System;
using System.Net;
using System.Net.Sockets;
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
            _ = TestEnvironment.Locator;
            // A loopback port that refuses, so the report never leaves this machine.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            SimpleIoc.Default.Unregister<RavenClient>();
            SimpleIoc.Default.Register(() => new RavenClient($"http://key@127.0.0.1:{port}/1"));
            try
            {
                Assert.False(LogManager.GetLogger(nameof(StartTests)).LogExceptionSentry(new InvalidOperationException("test report")));
            }
            finally
            {
                // The locator registers the missing client again, from App.config.
                SimpleIoc.Default.Unregister<RavenClient>();
                _ = new ViewModelLocator();
            }
        }
    }
}
