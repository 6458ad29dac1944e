using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ws = Extio3.WebServiceModel;

namespace KVMClient.Internal
{
    /// <summary>
    /// Wrapper for a service stack json service client call to an extio3 web endpoint that provides a timeout parameter
    /// for the transmission of a request to a device.
    /// </summary>
    /// <seealso cref="KVMClient.Internal.RestWebServiceClientBase" />
	class RestWebServiceClientServiceJson : RestWebServiceClientBase
    {
        /// <summary>
        /// Shared by every instance because the client cache below is static; all log output from
        /// this type goes to one logger.
        /// </summary>
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();
        /// <summary>
        /// Each cached client allows this many calls at once; a semaphore count equal to this value
        /// means no call is in flight, which is how disposal decides a client is idle.
        /// </summary>
        private const int MaxConcurrentRequests = 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestWebServiceClientServiceJson"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="proxy">The proxy.</param>
        public RestWebServiceClientServiceJson(Uri uri, System.Net.IWebProxy proxy) : base(uri, proxy)
        {

        }

        /// <summary>
        /// Gets or sets the password with which to perform service client calls.
        /// </summary>
        public override string Password
        {
            get => base.Password;

            set
            {
                if (value != base.Password)
                {
                    base.Password = value;
                    // The cached client holds the old credentials, so it is dropped from the cache
                    // and the next call builds a new one with the new password.
                    DisposeClientIfNeeded();
                }
            }
        }

        /// <summary>
        /// Get or set the proxy that service client calls should be sent through.
        /// </summary>
        /// <value>
        /// The proxy.
        /// </value>
        public override System.Net.IWebProxy Proxy
        {
            get => base.Proxy;

            set
            {
                if (value != base.Proxy)
                {
                    base.Proxy = value;
                    // Same as for the password: the cached client keeps the old proxy until it is
                    // evicted here.
                    DisposeClientIfNeeded();
                }
            }

        }

        /// <summary>
        /// Gets the logger instance.
        /// </summary>
        protected override ILogger2 Logger { get { return Log; } }

		/// <summary>
		/// Dispose clients whose unresolved uri string matches that specified.
		/// </summary>
		/// <param name="uri">The URI.</param>
		public static void DisposeClients(string uri = "*")
        {
            // Filled under the lock but disposed outside it, so that disposing never runs while
            // the cache is locked.
            List<Client> clientsForDisposal = null;

            // As there is no need to resume requests in processing with clients to be disposed, 
            // the bypass access in this function is considered the least invasive solution.
            var regexText = (uri ?? "*").Replace("*", ".+").Replace("%", ".+")
                .Replace("#", @"\d").Replace("@", @"[a-zA-Z]")
                .Replace("?", @"\w");
            // The wildcards become regex pieces: "*" and "%" match one or more characters, "#" a
            // digit, "@" a letter, "?" a word character. The pattern is not anchored, so
            // "10.0.0.#" also matches inside longer strings. A null argument is treated as "*".
            var regextToMatch = new System.Text.RegularExpressions.Regex(regexText);
            lock (ClientsLock)
            {
                var entriesForRemoval = Clients?.Where(s => regextToMatch.IsMatch(s.Value.UnresolvedUri)).ToList();
                clientsForDisposal = entriesForRemoval?.Select(e => e.Value).ToList();
                // Entries are removed even when they are busy, so later calls build a fresh client
                // while requests already running finish on the old one.
                entriesForRemoval?.ForEach(e => Clients?.Remove(e.Key));
            }

            if (clientsForDisposal != null)
            {
                System.Threading.Tasks.Parallel.ForEach(clientsForDisposal, (client) =>
                {
                    // Only the first dispose request counts, and the client is disposed here only
                    // when no call holds the semaphore; otherwise the call that finishes last
                    // disposes it in its finally block.
                    if (client.RequestDispose() && 
                        client.SemaphoreSlim.CurrentCount == RestWebServiceClientServiceJson.MaxConcurrentRequests)
                    {
                        client.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Clears all service point certificates associated with clients previously communicated with.
        /// Required for SSL connections when the certificate or the references resolved addressed change.
        /// </summary>
        public static void ClearAllServicePointCertificates()
        {
            List<Uri> uris = null;

            lock (ClientsLock)
            {
                // Clients whose address has not been resolved yet have no base URI and therefore
                // no service point to clear.
                uris = Clients.Where(e => !string.IsNullOrWhiteSpace(e.Value.JsonClient.BaseUri))
                              .Select(e => new Uri(e.Value.JsonClient.BaseUri)).ToList();
            }

            if (uris != null)
            {
				Parallel.ForEach(uris, clientUri =>
				{
					var servicePoint = System.Net.ServicePointManager.FindServicePoint(clientUri);
					//If nobody has cached the certificate then don't bother trying to clear it, since it will just get refreshed next time it is used.
					if (servicePoint?.Certificate != null)
					{
						try
						{
							//The preferred way is to call ServicePointManager.ResetAllConnections, but this is not available here.
							//Alternatives might be to refactor the JsonServiceClient pieces to a secodary AppDomain, which would also prevent the need for this fussing about, and 
							//the result of modifying ServicePointManager.MaxServicePointIdleTime, but this too was deemed risky to change.
							var type = servicePoint.GetType();
							// Reflection on private framework members; if a member is not found,
							// the exception is swallowed below and the certificate stays cached.
							var lookupString = (string)type.GetProperty("LookupString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(servicePoint, null);
							var servicePointTable = (System.Collections.Hashtable)typeof(System.Net.ServicePointManager).InvokeMember("s_ServicePointTable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetField, null, null, new object[] { });
							lock (servicePointTable)
							{
								// Removing the entry makes the next request create a new service
								// point, which checks the server certificate again.
								servicePointTable.Remove(lookupString);
							}
							// Closes the pooled connections so that an open TLS session cannot
							// keep using the old certificate.
							type.GetMethod("ReleaseAllConnectionGroups", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(servicePoint, new object[] { });
						}
						catch
						{
							//do nothing - its ok because all of our prior certificates were trust anyhow
						}
					}
				});
			}
		}

        /// <summary>
        /// Guards the static client cache; every read or change of Clients happens under this lock.
        /// </summary>
        private static readonly object ClientsLock = new object();
		/// <summary>
		/// Keyed by user name and unresolved URI string, so one endpoint used with different user
		/// names gets separate clients.
		/// </summary>
		private static Dictionary<Tuple<string, string>, Client> Clients { get; set; } = new();
        /// <summary>
        /// Completes the given source so that a WhenAny wait stops when the token is cancelled;
        /// TrySetResult makes a second call harmless.
        /// </summary>
        private static readonly Action<object> CancellationAction = new(obj =>
        {
            (obj as System.Threading.Tasks.TaskCompletionSource<bool>).TrySetResult(true);
        });

        protected override TResponse Send<TResponse>(string method, ServiceStack.IReturn<TResponse> requestDto, TimeSpan? timeout)
        {
            // The timeout passed here overwrites the timeout of the shared client, so concurrent
            // calls on one endpoint use whichever timeout was set last.
            var client = GetClient(timeout);
            var semaphoreAcquired = false;

            try
            {
                if (client.DisposeRequested)
                {
                    // A client marked for disposal is not used; the call returns default instead
                    // of a response.
                    return default;
                }
                else
                {
                    // Blocks while the maximum number of concurrent requests is already in
                    // progress.
                    client.SemaphoreSlim?.Wait();
                    semaphoreAcquired = client.SemaphoreSlim != null;
                    // The base URI is resolved lazily on the first call, inside the semaphore.
                    client.EnsureDnsAddressIsResolved();

                    switch (method)
                    {
                        case "GET":
                            return client.JsonClient.Get(requestDto);
                        case "PUT":
                            return client.JsonClient.Put(requestDto);
                        case "POST":
                            return client.JsonClient.Post(requestDto);
                        case "DELETE":
                            return client.JsonClient.Delete(requestDto);
                        case "PATCH":
                            return client.JsonClient.Patch(requestDto);
                    }
                }
            }
            catch (Exception ex)
            {
                // HandleWebServiceException decides whether to rethrow; when it returns false the
                // caller gets default.
                if (HandleWebServiceException(method, ex))
                {
                    throw;
                }
                else
                {
                    //supress the exeception to propagate upwards and continue
                }
            }
            finally
            {
                // Released only when this call took the semaphore; the last call to finish on a
                // client marked for disposal disposes it.
                if (semaphoreAcquired &&
                    client.SemaphoreSlim.Release() == RestWebServiceClientServiceJson.MaxConcurrentRequests - 1 &&
                    client.DisposeRequested)
                {
                    client.Dispose();
                }
            }

            // Also reached for an HTTP method other than the five handled above.
            return default;
        }

        protected override async System.Threading.Tasks.Task<TResponse> SendAsync<TResponse>(string method, ServiceStack.IReturn<TResponse> requestDto, System.Threading.CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // Completed by cancellation, or in the finally block, so that WhenAny always has a
            // task that can finish.
            var cancellationTaskCompletedSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var client = GetClient(timeout);
            var semaphoreAcquired = false;

            try
            {
                if (client.DisposeRequested)
                {
                    return default;
                }

                if (client.SemaphoreSlim != null)
                {
                    // Cancellation while waiting here throws before the semaphore is taken.
                    await client.SemaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
                    semaphoreAcquired = true;
                }

                await client.EnsureDnsAddressIsResolvedAsync().ConfigureAwait(false);

                // The registration is disposed when this block ends, so the token no longer holds
                // a reference to the completion source.
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletedSource))
                {
                    System.Threading.Tasks.Task<TResponse> result = null;

                    switch (method)
                    {
                        case "GET":
                            result = client.JsonClient.GetAsync(requestDto);
                            break;
                        case "PUT":
                            result = client.JsonClient.PutAsync(requestDto);
                            break;
                        case "POST":
                            result = client.JsonClient.PostAsync(requestDto);
                            break;
                        case "DELETE":
                            result = client.JsonClient.DeleteAsync(requestDto);
                            break;
                        case "PATCH":
                            result = client.JsonClient.PatchAsync(requestDto);
                            break;
                    }

                    // Cancellation does not abort the HTTP call; the caller simply stops waiting
                    // for it.
                    var completedTask = await System.Threading.Tasks.Task.WhenAny(result, cancellationTaskCompletedSource.Task).ConfigureAwait(false);
                    if (completedTask == result)
                    {
                        return await result.ConfigureAwait(false);
                    }
                    else
                    {
                        // The abandoned request is handed off so that its later failure is still
                        // observed; the caller gets default.
                        AwaitAndCatchException(method, result);
                        return default;
                    }
                }
            }
            catch (Exception ex)
            {
                if (HandleWebServiceException(method, ex))
                {
                    throw;
                }
                else
                {
                    //supress the exeception to propagate upwards and continue
                }
            }
            finally
            {
                if (semaphoreAcquired &&
                    client.SemaphoreSlim.Release() == RestWebServiceClientServiceJson.MaxConcurrentRequests - 1 &&
                    client.DisposeRequested)
                {
                    client.Dispose();
                }

                // Completes the source if cancellation never fired, so nothing keeps waiting on
                // it.
                CancellationAction.Invoke(cancellationTaskCompletedSource);
            }

            return default;
        }

        private bool DisposeClientIfNeeded()
        {
            var instanceTupleKey = Tuple.Create(UserName, UriString);
            Client clientForDisposal = null;

            bool disposeClient = false;

            // As there is no need to resume requests in processing with clients to be disposed, 
            // the bypass access in this function is considered the least invasive solution.
            lock (ClientsLock)
            {
                Clients?.TryGetValue(instanceTupleKey, out clientForDisposal);

                if (clientForDisposal != null)
                {
                    // The entry is evicted only when its credentials or proxy differ from this
                    // instance's current values.
                    if (clientForDisposal.JsonClient.Password != Password ||
                        clientForDisposal.JsonClient.Proxy != Proxy)
                    {
                        if (clientForDisposal.RequestDispose())
                        {
                            // A missing semaphore counts as busy, so this method does not dispose
                            // the client.
                            if ((clientForDisposal.SemaphoreSlim?.CurrentCount ?? 0) ==
                                RestWebServiceClientServiceJson.MaxConcurrentRequests)
                            {
                                disposeClient = true;
                            }
                        }

                        Clients.Remove(instanceTupleKey);
                    }
                }
            }

            if (disposeClient)
            {
                clientForDisposal.Dispose();
            }

            return disposeClient;
        }

        /// <summary>
        /// Reuses the cached client for this user and URI, or creates one and caches it; either way
        /// the result has the requested timeout.
        /// </summary>
        private Client GetClient(TimeSpan? timeout)
        {
            Client client = null;
            var instanceTupleKey = Tuple.Create(UserName, UriString);

            lock (ClientsLock)
            {
                Clients?.TryGetValue(instanceTupleKey, out client);

                if (client != null)
                {
                    // This changes the timeout for every caller sharing this client.
                    client.JsonClient.Timeout = timeout;
                }
                else
                {
                    var jsonClient = new ServiceStack.JsonServiceClient()
                    {
                        UserName = UserName,
                        Password = Password,
                        Proxy = Proxy,
                        AlwaysSendBasicAuthHeader = true,
                        Timeout = timeout,
                        DisableAutoCompression = true
                    };

                    client = new Client(jsonClient, UriString);

                    // Runs on every outgoing request: it sends credentials up front, accepts gzip
                    // responses, and applies this instance's certificate check.
                    jsonClient.RequestFilter = new Action<System.Net.HttpWebRequest>(c =>
                    {
                        c.PreAuthenticate = true;
                        c.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
                        c.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    });

                    Clients.Add(instanceTupleKey, client);
                }
            }

            return client;
        }

        /// <summary>
        /// Creates and caches a service client object for each communication to every unique endpoint.
        /// </summary>
        private class Client : System.IDisposable
        {
            /// <summary>
            /// An int rather than a bool so that Interlocked.Exchange can set it; 1 means disposal
            /// has been requested.
            /// </summary>
            private int disposeRequested = 0;
            private bool isDisposed = false;

            /// <summary>
            /// Makes sure concurrent first calls resolve the address only once.
            /// </summary>
            private readonly Nito.AsyncEx.AsyncLock dnsAddressAsyncLock = new Nito.AsyncEx.AsyncLock();

            /// <summary>
            /// Gets the semaphore slim to control the number of concurrent calls that can take place through the JsonClient.
            /// </summary>
            /// <value>
            /// The semaphore slim.
            /// </value>
            public System.Threading.SemaphoreSlim SemaphoreSlim { get; set; } = new System.Threading.SemaphoreSlim(MaxConcurrentRequests);

            /// <summary>
            /// Initializes a new instance of the <see cref="Client"/> class.
            /// </summary>
            /// <param name="jsonClient">The json client.</param>
            /// <param name="unresolvedUri">The unresolved URI.</param>
            public Client(ServiceStack.JsonServiceClient jsonClient, string unresolvedUri)
            {
                JsonClient = jsonClient;
                UnresolvedUri = unresolvedUri;
            }

			/// <summary>
			/// Gets the unresolved URI.
			/// </summary>
			/// <value>
			/// The unresolved URI.
			/// </value>
			public string UnresolvedUri { get; }

            /// <summary>
            /// Gets the json client.
            /// </summary>
            /// <value>
            /// The json client.
            /// </value>
            public ServiceStack.JsonServiceClient JsonClient { get; private set; }

			/// <summary>
			/// Gets a value indicating whether a dispose request has been made.
			/// </summary>
			/// <value>
			///   <c>true</c> if a dispose request has been made; otherwise, <c>false</c>.
			/// </value>
			public bool DisposeRequested => disposeRequested == 1;

            /// <summary>
            /// Ensures the dns address is resolved.
            /// </summary>
            /// <returns></returns>
            public async System.Threading.Tasks.Task EnsureDnsAddressIsResolvedAsync()
            {
                // Checked again after the lock is taken, because another caller may have resolved
                // the address while this one waited.
                if (JsonClient.BaseUri == null)
                {
                    using (await dnsAddressAsyncLock.LockAsync().ConfigureAwait(false))
                    {
                        if (JsonClient.BaseUri == null)
                        {
                            JsonClient.BaseUri = await RestWebServiceClientBase.ResolveAddressFromDnsAsync(UnresolvedUri).ConfigureAwait(false);
                        }
                    }
                }
            }

            /// <summary>
            /// Ensures the dns address is resolved.
            /// </summary>
            public void EnsureDnsAddressIsResolved()
            {
                if (JsonClient.BaseUri == null)
                {
                    using (dnsAddressAsyncLock.Lock())
                    {
                        if (JsonClient.BaseUri == null)
                        {
                            JsonClient.BaseUri = ResolveAddressFromDns(UnresolvedUri);
                        }
                    }
                }
            }

            /// <summary>
            /// Responds with a request to dispose of this object. If this is the first request, the
            /// object will be disposed when the number of clients using this object is zero.
            /// </summary>
            /// <returns></returns>
            public bool RequestDispose() => System.Threading.Interlocked.Exchange(ref disposeRequested, 1) == 0;

			public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

			protected virtual void Dispose(bool disposing)
            {
                if (!isDisposed)
                {
                    if (disposing)
                    {
                        JsonClient?.Dispose();
                        JsonClient = null;

                        SemaphoreSlim?.Dispose();
                        SemaphoreSlim = null;
                    }
                }

                isDisposed = true;
            }
        }
    }
}
