/*
 * Tests HttpServiceLocatorUtils against service_locator.py, which the fixture starts with python3
 * from the test output folder on a free local port. The fixture polls IsServerAvailable up to 100
 * times 100 ms apart, about ten seconds, before the tests run, and kills the process on Dispose.
 * The tests publish, read and delete a service and check calls where nothing listens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NationalInstruments.VeriStand.Internal.HttpServiceLocator;
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    /// <summary>
    /// Runs the service locator stand-in on a free local port while the tests run.
    /// </summary>
    public class ServiceLocatorFixture : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the port is chosen before the
        /// script is started with it.
        /// </summary>
        public readonly int Port = HttpServiceLocatorTests.FreePort();
        private readonly Process _server;

        public ServiceLocatorFixture()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service_locator.py");
            // The script path is quoted so a folder with spaces stays one argument;
            // UseShellExecute false starts python3 directly.
            _server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + Port) { UseShellExecute = false });
            for (int i = 0; i < 100 && !HttpServiceLocatorUtils.IsServerAvailable("localhost", Port); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            _server.Kill();
            // WaitForExit blocks until the killed process has ended.
            _server.WaitForExit();
        }
    }

    public class HttpServiceLocatorTests : IClassFixture<ServiceLocatorFixture>
    {
        private readonly int _port;

        public HttpServiceLocatorTests(ServiceLocatorFixture fixture)
        {
            _port = fixture.Port;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released by
            // stopping the listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void PublishGetAndDeleteService()
        {
            HttpServiceLocatorUtils.PublishService("localhost", _port, "Gateway", "3580", "3000");
            // The ports come back as strings, in the order they were published: endpoint, then
            // listener.
            Assert.True(HttpServiceLocatorUtils.TryGetServicePorts("localhost", _port, "Gateway", out string endpoint, out string listener));
            Assert.Equal("3580", endpoint);
            Assert.Equal("3000", listener);

            Assert.True(HttpServiceLocatorUtils.TryDeleteService("localhost", _port, "Gateway"));
            Assert.False(HttpServiceLocatorUtils.TryGetServicePorts("localhost", _port, "Gateway", out endpoint, out listener));
            // When no service is found, both out values are empty strings rather than null.
            Assert.Equal("", endpoint);
            Assert.Equal("", listener);
            // Deleting a service that is no longer there returns false.
            Assert.False(HttpServiceLocatorUtils.TryDeleteService("localhost", _port, "Gateway"));
        }

        [Fact]
        public void IsServerAvailable_OnlyWhereTheLocatorListens()
        {
            Assert.True(HttpServiceLocatorUtils.IsServerAvailable("localhost", _port));
            // A newly chosen free port has nothing listening, so the check reports false.
            Assert.False(HttpServiceLocatorUtils.IsServerAvailable("localhost", FreePort()));
        }

        [Fact]
        public void PublishService_NobodyListening_ThrowsServiceLocatorException()
        {
            Assert.Throws<HttpServiceLocatorException>(() =>
                HttpServiceLocatorUtils.PublishService("localhost", FreePort(), "Gateway", "3580", "3000"));
        }
    }
}
