using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Internal.HttpServiceLocator
{
    /// <summary>
    /// Utility class around the LabVIEW Real-Time Service Locator API
    /// </summary>
    internal static class HttpServiceLocatorUtils
    {
        #region Public Methods

        /// <summary>
        /// Probes for a response on port 3580 of localhost
        /// </summary>
        /// <returns>true for success</returns>
        public static bool IsServerAvailable()
        {
            return IsServerAvailable("localhost", _serverPort);
        }

        /// <summary>
        /// Probes for a response on port 3580
        /// </summary>
        /// <param name="host">hostname</param>
        /// <returns>true for success</returns>
        public static bool IsServerAvailable(string host)
        {
            return IsServerAvailable(host, _serverPort);
        }

        /// <summary>
        /// Publishes a service to the port forwarding service.
        /// </summary>
        /// <param name="serviceKey">Key that names the service and is appended to URLs for the service.</param>
        /// <param name="endpointUriPort">The target endpoint port as a string.  For example, "3580"</param>
        /// <param name="listenerUriPort">The port mapping at listener (external) IP address as a string. For example, "3000"</param>
        public static void PublishService(string serviceKey, string endpointUriPort, string listenerUriPort)
        {
            PublishService("localhost", _serverPort, serviceKey, endpointUriPort, listenerUriPort);
        }

        /// <summary>
        /// Tries to get the service information from the Service Locator at the given host.
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="serviceKey">Name of the service to get.</param>
        /// <param name="endpointUriPort">Out parameter. The target endpoint port as a string.  For example, "3580". Empty if fails.</param>
        /// <param name="listenerUriPort">Out parameter. The port mapping at listener (external) IP address as a string. For example, "3000". Empty if fails.</param>
        /// <returns>True if success. False if connection fails for any reason (including timeout).</returns>
        public static bool TryGetServicePorts(string host, string serviceKey, out string endpointUriPort, out string listenerUriPort)
        {
            return TryGetServicePorts(host, _serverPort, serviceKey, out endpointUriPort, out listenerUriPort);
        }

        /// <summary>
        /// Tries to delete a service with the service locator.
        /// </summary>
        /// <param name="serviceKey">Service name of the service to delete.</param>
        /// <returns>True if success.</returns>
        public static bool TryDeleteService(string serviceKey)
        {
            return TryDeleteService("localhost", _serverPort, serviceKey);
        }

        /// <summary>
        /// Probes for a response on the given port
        /// </summary>
        /// <param name="host">hostname</param>
        /// <param name="port">port</param>
        /// <returns>true for success</returns>
        internal static bool IsServerAvailable(string host, int port)
        {
            try
            {
                using (var serviceLocator = new HttpServiceLocator(host, port))
                {
                    // Task.Run moves the async call onto the thread pool, so blocking on Result
                    // does not deadlock a caller that has a synchronization context. Any failure,
                    // including a bad host that makes the Uri constructor throw, is reported as
                    // false.
                    return Task.Run(() => serviceLocator.IsServerAvailableAsync(CancellationToken.None)).Result;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Publishes a service to the port forwarding service.
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port on the host</param>
        /// <param name="serviceKey">Key that names the service and is appended to URLs for the service.</param>
        /// <param name="endpointUriPort">The target endpoint port as a string.  For example, "3580"</param>
        /// <param name="listenerUriPort">The port mapping at listener (external) IP address as a string. For example, "3000"</param>
        internal static void PublishService(string host, int port, string serviceKey, string endpointUriPort, string listenerUriPort)
        {
            using (var serviceLocator = new HttpServiceLocator(host, port))
            {
                var serviceData = new Dictionary<string, string>();
                // Stored as one "Ports" entry joined with ';', for example "3580;3000".
                // TryGetServicePorts splits on the same character and wants exactly two parts, so
                // a port string that itself holds ';' cannot be read back.
                serviceData.Add(_portsKey, string.Join(_portsSeparator.ToString(CultureInfo.InvariantCulture), endpointUriPort, listenerUriPort));
                try
                {
                    Task.Run(() => serviceLocator.PublishServiceAsync(serviceKey, serviceData, CancellationToken.None)).Wait();
                }
                // When Task.Run(...).Wait() fails, an anonynous AggregateException is thrown
                // Rethrow the first inner exception
                catch (AggregateException ex)
                {
                    // Unwrapping gives callers the HttpServiceLocatorException or
                    // HttpRequestException itself instead of an AggregateException. Rethrowing
                    // this way resets the inner exception's stack trace.
                    throw ex.InnerException;
                }
            }
        }

        /// <summary>
        /// Tries to get the service information from the Service Locator at the given host.
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port on the host</param>
        /// <param name="serviceKey">Name of the service to get.</param>
        /// <param name="endpointUriPort">Out parameter. The target endpoint port as a string.  For example, "3580". Empty if fails.</param>
        /// <param name="listenerUriPort">Out parameter. The port mapping at listener (external) IP address as a string. For example, "3000". Empty if fails.</param>
        /// <returns>True if success. False if connection fails for any reason (including timeout).</returns>
        internal static bool TryGetServicePorts(string host, int port, string serviceKey, out string endpointUriPort, out string listenerUriPort)
        {
            endpointUriPort = string.Empty;
            listenerUriPort = string.Empty;

            try
            {
                using (var serviceLocator = new HttpServiceLocator(host, port))
                {
                    // The fetch throws for a non-OK status or malformed data. The outer catch
                    // turns that into a false return, with both out values left empty.
                    var serviceData = Task.Run(() => serviceLocator.GetServiceDataAsync(serviceKey, CancellationToken.None)).Result;
                    string portsString;
                    if (serviceData.TryGetValue(_portsKey, out portsString))
                    {
                        var ports = portsString.Split(_portsSeparator);
                        // A missing "Ports" key or a value that does not split into exactly two
                        // parts also ends in false, with both outputs left empty.
                        if (ports.Length == 2)
                        {
                            endpointUriPort = ports[0];
                            listenerUriPort = ports[1];
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catch any exception created from HttpServiceLocator
            }
            return false;
        }

        /// <summary>
        /// Tries to delete a service with the service locator.
        /// </summary>
        /// <param name="host">Hostname</param>
        /// <param name="port">Port on the host</param>
        /// <param name="serviceKey">Service name of the service to delete.</param>
        /// <returns>True if success.</returns>
        internal static bool TryDeleteService(string host, int port, string serviceKey)
        {
            try
            {
                using (var serviceLocator = new HttpServiceLocator(host, port))
                {
                    // Wait surfaces failures as an AggregateException, which the catch below
                    // treats the same as any other error.
                    Task.Run(() => serviceLocator.DeleteServiceAsync(serviceKey, CancellationToken.None)).Wait();
                }
            }
            catch (Exception)
            {
                // Catch any exception created from HttpServiceLocator
                return false;
            }
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// HttpClient wrapper for RTServiceLocator to manage its HttpClient member
        /// </summary>
        private class HttpServiceLocator : IDisposable
        {
            #region Private Members
            
            // HttpClient member
            private readonly HttpClient _httpClient;

            // Determines if the object has been disposed, used by IDisposable pattern
            private int _disposedValue;

            #endregion Private Members

            #region Constructors

            /// <summary>
            /// Constructor - Creates a new HttpClient instance with base address http://host:port
            /// </summary>
            /// <param name="host">Hostname</param>
            /// <param name="port">Port</param>
            public HttpServiceLocator(string host, int port)
            {
                // Each locator instance owns its own HttpClient, which is disposed with it. Every
                // public helper call therefore opens a fresh client.
                _httpClient = new HttpClient();
                _httpClient.BaseAddress = new Uri(string.Format("http://{0}:{1}", host, port));
            }

            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Deletes a service from the service locator.
            /// </summary>
            /// <param name="serviceKey">Service name of the service to delete.</param>
            /// <param name="cancellationToken">Cancellation Token</param>
            /// <returns>A <see cref="Task"/> representing any activity of the delete service operation.</returns>
            public async Task DeleteServiceAsync(string serviceKey, CancellationToken cancellationToken)
            {
                try
                {
                    // The key goes raw into the query. Characters that carry meaning in a URI,
                    // such as '&' or '#', would change the request.
                    var uri = new Uri("delete?" + serviceKey, UriKind.Relative);
                    using (var httpResponse = await _httpClient.GetAsync(uri, cancellationToken))
                    {
                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpServiceLocatorException("Failed to delete service " + serviceKey + ": " +
                                httpResponse.ReasonPhrase);
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    throw new HttpServiceLocatorException("Failed to delete service " + serviceKey, ex);
                }
            }

            /// <summary>
            /// Gets a service endpoint from the service locator.
            /// </summary>
            /// <param name="serviceKey">Service name of the service to get.</param>
            /// <param name="cancellationToken">Cancellation Token</param>
            /// <returns>A <see cref="Task"/> that represents the get service endpoint operation. The 
            /// <see cref="Task"/> result is an <see cref="IReadOnlyDictionary{TKey,TValue}"/> with the service data.</returns>
            public async Task<IReadOnlyDictionary<string, string>> GetServiceDataAsync(string serviceKey, CancellationToken cancellationToken)
            {
                try
                {
                    var uri = new Uri(serviceKey, UriKind.Relative);
                    using (var response = await _httpClient.GetAsync(uri, cancellationToken))
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpServiceLocatorException("Failed to get data for service " + serviceKey + ": " +
                                response.ReasonPhrase);
                        }
                        var serviceData = await response.Content.ReadAsStringAsync();
                        // ReadAsStringAsync takes no token here, so cancellation is checked only
                        // after the body has been read.
                        cancellationToken.ThrowIfCancellationRequested();
                        return ParseDataToDictionary(serviceData);
                    }
                }
                catch (HttpRequestException ex)
                {
                    throw new HttpServiceLocatorException("Failed to get data for service " + serviceKey, ex);
                }
                catch (ArgumentException ex)
                {
                    throw new HttpServiceLocatorException("Failed to get data for service " + serviceKey, ex);
                }
            }

            /// <summary>
            /// Publish a service to the port-forwarding service.
            /// </summary>
            /// <param name="serviceKey">Service name of the service to publish.</param>
            /// <param name="serviceData"><see cref="IReadOnlyDictionary{TKey,TValue}"/> Service data dictionary.</param>
            /// <param name="cancellationToken">Cancellation Token</param>
            /// <returns>A <see cref="Task"/> representing any activity of the publish service operation.</returns>
            public async Task PublishServiceAsync(string serviceKey, IReadOnlyDictionary<string, string> serviceData, CancellationToken cancellationToken)
            {
                string html;
                // If in the LV RT headless publish VI, a single key value pair is expected
                var serviceDataFirstOrDefault = serviceData?.FirstOrDefault();
                if (serviceDataFirstOrDefault.HasValue)
                {
                    // Only the first pair is sent even if the dictionary holds more, so any
                    // further entries are dropped without notice. Content-Length is the character
                    // count of "key=value" without the trailing CRLF. For example,
                    // "Ports=3580;3000" gives 15.
                    var serviceDataPairString = serviceDataFirstOrDefault.Value.Key + "=" + serviceDataFirstOrDefault.Value.Value;
                    var serviceDataLength = serviceDataPairString.Length.ToString(CultureInfo.InvariantCulture);
                    html = "HTTP/1.0 200 OK\r\nServer: Service Locator\r\nConnection: Close\r\nContent-Type: text/html\r\nContent-Length: " + serviceDataLength + "\r\n\r\n" + serviceDataPairString + "\r\n";
                }
                else //No data for service, we should save the nodes service path; to be used for redirection
                {
                    html = "HTTP/1.0 302 Moved Temporarily\r\nServer: LabVIEW\r\nConnection: Close\r\nLocation:" + _httpClient.BaseAddress.OriginalString + "/" + serviceKey + "?%p\r\n\r\n";
                }
                // The whole stored response, CRLFs included, travels in the query string, so it
                // must be percent-escaped to survive as a single publish argument.
                var urlEncodedServiceString = Uri.EscapeDataString(html);
                try
                {
                    var uri = new Uri("publish?" + serviceKey + "=" + urlEncodedServiceString, UriKind.Relative);
                    using (var httpResponse = await _httpClient.GetAsync(uri, cancellationToken))
                    {
                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            throw new HttpServiceLocatorException("Failed to publish " + serviceKey + ": " +
                                httpResponse.ReasonPhrase);
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    throw new HttpServiceLocatorException("Failed to publish " + serviceKey, ex);
                }
            }

            /// <summary>
            /// Determine if the service locator is running.
            /// </summary>
            /// <param name="cancellationToken">Cancellation Token</param>
            /// <returns>A <see cref="Task"/> representing any activity of the service locator availability query operation.</returns>
            public async Task<bool> IsServerAvailableAsync(CancellationToken cancellationToken)
            {
                try
                {
                    // The "list?" request is used only as a liveness probe. Any status other than
                    // OK counts as unavailable, and the body is ignored.
                    var uri = new Uri("list?", UriKind.Relative);
                    using (var httpResponse = await _httpClient.GetAsync(uri, cancellationToken))
                    {
                        return httpResponse.StatusCode == HttpStatusCode.OK;
                    }
                }
                catch (HttpRequestException)
                {
                    return false;
                }
            }

            #endregion Public Methods
            
            #region Private Methods

            /// <summary>
            /// Parse string data into a dictionary based on '=' and '\r\n' separators.
            /// </summary>
            /// <param name="data">String data to parse</param>
            /// <returns>Dictionary of the parsed key-value pairs</returns>
            private IReadOnlyDictionary<string, string> ParseDataToDictionary(string data)
            {
                var serviceData = new Dictionary<string, string>();
                // Empty lines are skipped, so empty or blank-line-only data gives an empty
                // dictionary rather than an error.
                var rawServiceData = data.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var pair in rawServiceData)
                {
                    // A value that contains '=' produces more than two parts and is rejected. A
                    // line with no '=' is rejected as well.
                    var keyValue = pair.Split('=');
                    if (keyValue.Length != 2)
                    {
                        throw new ArgumentException("received unexpected key-value string " + pair, nameof(data));
                    }
                    // A repeated key overwrites the earlier one, so the last occurrence wins. Keys
                    // and values are trimmed of surrounding whitespace.
                    serviceData[keyValue.First().Trim()] = keyValue.Last().Trim();
                }
                return serviceData;
            }

            #endregion Private Methods

            #region IDisposable Implementation Methods

            /// <summary>
            /// IDisposable implementation for proper cleanup
            /// </summary>
            /// <param name="disposing">True if only disposing</param>
            protected virtual void Dispose(bool disposing)
            {
                // The atomic flag lets only the first Dispose call do any work, even if the
                // finalizer and an explicit Dispose race.
                if (Interlocked.CompareExchange(ref _disposedValue, 1, 0) != 0) return;

                // Dispose managed resources
                if (disposing)
                {
                    _httpClient.Dispose();
                }
            }

            /// <summary>
            /// Finalizer to call Dispose with false.
            /// </summary>
            ~HttpServiceLocator()
            {
                Dispose(false);
            }

            /// <summary>
            /// Disposes the inner HttpClient instance
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                // Once the client has been disposed, the finalizer has nothing left to do.
                GC.SuppressFinalize(this);
            }

            #endregion IDisposable Implementation Methods
        }

        #endregion Private Methods

        #region Private Members

        // Default port for the Service Locator
        internal static readonly int _serverPort = 3580;
        // Key to retrieve the ports in the service data
        private static readonly string _portsKey = "Ports";
        // List item separator, in this case, semicolon
        private static readonly char _portsSeparator = ';';

        #endregion Private Members
    }

    #region HttpServiceLocatorException

    /// <summary>
    /// The serialization constructor below keeps the exception able to cross serialization
    /// boundaries.
    /// </summary>
    [Serializable]
    public class HttpServiceLocatorException : Exception
    {
        #region HttpServiceLocatorException Constructors

        public HttpServiceLocatorException()
        {
        }

        public HttpServiceLocatorException(string message)
            : base(message)
        {
        }

        public HttpServiceLocatorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected HttpServiceLocatorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion HttpServiceLocatorException Constructors
    }

    #endregion HttpServiceLocatorException
}
