/*
 * Sends REST calls to the exchange API through one HttpClient per instance and deserializes the
 * JSON responses. A static lock serializes setting the shared Authorization header and starting
 * each request. Execute runs on the thread pool, enforces its per-request timeout by polling, and
 * returns default when the request's status check rejects the response. ExecuteGetStream returns
 * the raw response stream instead.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public class VisionExchangeHttpClient : IVisionExchangeHttpClient
    {
        /// <summary>
        /// Static, so every instance of this client waits on the same lock.
        /// </summary>
        static AsyncLock _asyncLock = new AsyncLock();
        class AsyncLock
        {
            readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
            /// <summary>
            /// One Releaser is reused for every acquisition, and each Dispose releases the
            /// semaphore once. Dispose it exactly once per LockAsync.
            /// </summary>
            readonly IDisposable _releaser;

            public AsyncLock()
            {
                _releaser = new Releaser(_semaphore);
            }

            public async Task<IDisposable> LockAsync()
            {
                await _semaphore.WaitAsync();
                return _releaser;
            }

            class Releaser : IDisposable
            {
                readonly SemaphoreSlim _semaphore;

                internal Releaser(SemaphoreSlim semaphore)
                {
                    _semaphore = semaphore;
                }

                public void Dispose()
                {
                    _semaphore.Release();
                }
            }
        }

        HttpClient Client { get; }

        public VisionExchangeHttpClient(HttpMessageHandler messageHandler)
        {
            Client = new HttpClient(messageHandler);
            // A one-day client timeout keeps HttpClient's own limit from firing first. Execute
            // applies the per-request limit through its cancellation token instead.
            Client.Timeout = TimeSpan.FromDays(1);
        }

        ///Executes the REST request and returns a typed result
        public async Task<T> Execute<T>(VisionExchangeRestRequest request)
        {
            using var response = await Task.Run(async () => {
                using CancellationTokenSource cts = new CancellationTokenSource(request.Timeout);
                Task<HttpResponseMessage> httpTask;

                // Setting the header and starting the send happen under the lock, so another call
                // cannot swap the bearer token between those two steps. The response is awaited
                // only after the lock is released.
                using (await _asyncLock.LockAsync())
                {
                    if (!string.IsNullOrEmpty(request.AccessToken))
                    {
                        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", request.AccessToken);
                    }
                    else
                    {
                        Client.DefaultRequestHeaders.Authorization = null;
                    }

                    StringContent content = null;

                    if (request.BodyObject != null)
                    {
                        var jsonString = JsonConvert.SerializeObject(
                            request.BodyObject,
                            Formatting.None
                        );

                        content = new StringContent(jsonString, Encoding.UTF8, "application/json");
                    }

                    // For example, BaseAddress "base" and Resource "items" give "base/items".
                    var url = $"{request.BaseAddress}/{request.Resource}";

                    switch (request.Method)
                    {
                        case MMethod.GET:
                            httpTask = Client.GetAsync(url, cts.Token);
                            break;
                        case MMethod.POST:
                            httpTask = Client.PostAsync(url, content, cts.Token);
                            break;
                        case MMethod.PUT:
                            httpTask = Client.PutAsync(url, content, cts.Token);
                            break;
                        case MMethod.DELETE:
                            httpTask = Client.DeleteAsync(url, cts.Token);
                            break;
                        default:
                            // An unknown method throws before anything is sent, and the using
                            // block still releases the lock.
                            throw new ApplicationException("Invalid Request Method");
                    }
                }

                // Polls every 50 ms and throws once the timeout token fires. The same token is
                // also passed to the HTTP call itself.
                while (!httpTask.IsCompleted)
                {
                    if (cts.Token.IsCancellationRequested)
                    {
                        throw new TaskCanceledException("HTTP request timedout!");
                    }

                    await Task.Delay(50);
                }

                return await httpTask;
            });

            // Only an explicit false from the callback returns default. With no callback, or with
            // true, the body is deserialized whatever the status code.
            var statusCheck = request.BypassStatusCodeCheckAction?.Invoke(response.StatusCode);

            if (statusCheck.HasValue && statusCheck.Value == false)
            {
                return default;
            }

            var contentString = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<T>(contentString);
        }

        public async Task<Stream> ExecuteGetStream(VisionExchangeStreamRequest request)
        {
            Task<Stream> httpTask;

            using (await _asyncLock.LockAsync())
            {
                if (!string.IsNullOrEmpty(request.AccessToken))
                {
                    Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", request.AccessToken);
                }
                else
                {
                    Client.DefaultRequestHeaders.Authorization = null;
                }

                // If both parts are set, they are joined with "/". If either part is blank, the
                // other is used alone: Resource "x" with an empty BaseAddress gives "x".
                var url = string.IsNullOrWhiteSpace(request.BaseAddress) ? request.Resource : string.IsNullOrWhiteSpace(request.Resource) ? request.BaseAddress : $"{request.BaseAddress}/{request.Resource}";

                // No cancellation token is passed here, so only the client's one-day timeout
                // limits this call.
                httpTask = Client.GetStreamAsync(url);
            }

            // Awaited after the lock has been released.
            return await httpTask;
        }
    }
}
