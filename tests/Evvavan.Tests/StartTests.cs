/*
 * Checks what ViewModelLocator registers in SimpleIoc.Default and that error reports reach a
 * report server. The second test points the shared RavenClient at a local port, first with nothing
 * listening and then with an HttpListener that captures one request. It then restores the
 * registration, because the tests share the container.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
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
            // Reading Locator builds the locator once, and that registers everything checked
            // below.
            var locator = TestEnvironment.Locator;
            Assert.IsType<ApplicationConfigurator>(SimpleIoc.Default.GetInstance<IApplicationConfigurator>());
            Assert.IsType<DbManager>(SimpleIoc.Default.GetInstance<IDbManager>());
            Assert.IsType<ProjectManager>(SimpleIoc.Default.GetInstance<IProjectManager>());
            Assert.IsType<LingManager>(SimpleIoc.Default.GetInstance<ILingManager>());
            Assert.IsType<ApplicationUpdater>(SimpleIoc.Default.GetInstance<IApplicationUpdater>());
            Assert.IsType<HtmlPdfGenerator>(SimpleIoc.Default.GetInstance<IHtmlPdfGenerator>());
            Assert.IsType<AreaCalculator>(SimpleIoc.Default.GetInstance<IAreaCalculator>());
            Assert.IsType<ProductSelector>(SimpleIoc.Default.GetInstance<IProductSelector>());
            Assert.True(SimpleIoc.Default.IsRegistered<RavenClient>());

            // SimpleIoc throws for a view model it cannot make.
            _ = (locator.Settings, locator.Activation, locator.Update, locator.IfcCompare3d, locator.Main);
            // TrialViewModel has a property of a WPF window type and cannot load here.
            Assert.True(SimpleIoc.Default.IsRegistered<TrialViewModel>());
            // Each import window gets a fresh item.
            Assert.NotSame(locator.Import, locator.Import);
        }

        [Fact]
        public void Error_report_reaches_the_report_server_and_is_false_when_it_cannot()
        {
            // Builds the locator first, so its RavenClient registration exists to be replaced.
            _ = TestEnvironment.Locator;
            // A free loopback port, so the report never leaves this machine.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system choose a free port. The listener stops at once, so only the
            // number is kept, and the port stays unused until HttpListener takes it.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            SimpleIoc.Default.Unregister<RavenClient>();
            // Registered as a factory, so the reporting code gets a client aimed at the chosen
            // port.
            SimpleIoc.Default.Register(() => new RavenClient($"http://key@127.0.0.1:{port}/1"));
            var logger = LogManager.GetLogger(nameof(StartTests));
            try
            {
                // Nothing listens yet: the port refuses.
                Assert.False(logger.LogExceptionSentry(new InvalidOperationException("test report")));
                using (var server = new HttpListener())
                {
                    server.Prefixes.Add($"http://127.0.0.1:{port}/");
                    server.Start();
                    // Serves one request on a background thread, so the report call below can run
                    // and wait for its reply; closing the response ends that request.
                    var received = Task.Run(() =>
                    {
                        var context = server.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        context.Response.Close();
                        return body;
                    });

                    Assert.True(logger.LogExceptionSentry(new InvalidOperationException("test report")));
                    // Waits at most 10 seconds for the body, so a missing request fails the test
                    // instead of hanging it.
                    Assert.True(received.Wait(10000));
                    // The captured body must carry the exception type and its message.
                    Assert.Contains("System.InvalidOperationException", received.Result);
                    Assert.Contains("test report", received.Result);
                }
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
