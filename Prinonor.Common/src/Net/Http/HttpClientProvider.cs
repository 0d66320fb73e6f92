/*
 * Holds HTTP client settings and lazily builds one cached HttpClient from them, with a shared,
 * lazily created default instance. Changing the handler, the handler-disposal flag, the buffer
 * size or the timeout cancels pending requests on the cached client and drops it. The next read of
 * Client then builds a fresh client with the current settings. The copy constructor takes the
 * settings, including the same handler object, but not the cached client. Dispose releases the
 * cached client.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Prinonor.Common.Net.Http
{
    public class HttpClientProvider : IDisposable
    {
        private bool _disposeHandler = true;
        /// <summary>
        /// The defaults are a 50 MiB response buffer (50 * 1024 * 1024 = 52,428,800 bytes), a
        /// 20-second timeout, and a client that disposes its handler.
        /// </summary>
        private long _maxResponseContentBufferSize = 50 * 1024 * 1024; // 50 mb
        private TimeSpan _timeout = TimeSpan.FromSeconds(20);

        private static HttpClientProvider _defaultProvider;

        public static HttpClientProvider DefaultProvider
        {
            get
            {
                if (_defaultProvider == null)
                {
                    _defaultProvider = new HttpClientProvider();
                }
                return _defaultProvider;
            }
        }

        private HttpClient _client;
        private HttpMessageHandler _clientHandler;

        public HttpClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = CreateClient();
                    // Records which handler the cached client was built over, so
                    // RejectCurrentClient can tell whether the handler has since been replaced.
                    _clientHandler = _messageHandler;
                }
                return _client;
            }
        }

        private HttpMessageHandler _messageHandler;

        public HttpMessageHandler MessageHandler
        {
            get { return _messageHandler; }
            set
            {
                _messageHandler = value;
                RejectCurrentClient();
            }
        }

        public bool DisposeHandler
        {
            get { return _disposeHandler; }
            set
            {
                _disposeHandler = value;
                RejectCurrentClient();
            }
        }

        public long MaxResponseContentBufferSize
        {
            get { return _maxResponseContentBufferSize; }
            set
            {
                _maxResponseContentBufferSize = value;
                RejectCurrentClient();
            }
        }

        public TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                RejectCurrentClient();
            }
        }

        public HttpClientProvider()
        {
            // CreateDefaultMessageHandler is virtual, so a subclass override runs here, before the
            // subclass constructor body.
            _messageHandler = CreateDefaultMessageHandler();
        }

        public HttpClientProvider(HttpClientProvider provider)
        {
            // The handler object is shared rather than copied, so clients from both providers send
            // through the same handler.
            _messageHandler = provider.MessageHandler;
            _disposeHandler = provider.DisposeHandler;
            _maxResponseContentBufferSize = provider.MaxResponseContentBufferSize;
            _timeout = provider.Timeout;
        }

        protected virtual HttpMessageHandler CreateDefaultMessageHandler()
        {
            var handler = new HttpClientHandler();
            // Each option is set only when the platform handler reports support for it.
            if (handler.SupportsAutomaticDecompression)
            {
                handler.AutomaticDecompression = DecompressionMethods.Deflate |
                                                 DecompressionMethods.GZip;
            }

            if (handler.SupportsRedirectConfiguration)
            {
                handler.MaxAutomaticRedirections = 5;
            }

            return handler;
        }

        public virtual HttpClient CreateClient()
        {
            HttpClient client;
            // A null MessageHandler falls back to HttpClient's own default handler, and in that
            // case the DisposeHandler flag is not passed.
            if (_messageHandler == null)
            {
                client = new HttpClient();
            }
            else
            {
                client = new HttpClient(_messageHandler, _disposeHandler);
            }

            client.MaxResponseContentBufferSize = _maxResponseContentBufferSize;
            client.Timeout = _timeout;

            return client;
        }

        private void RejectCurrentClient()
        {
            if (_client == null)
                return;

            _client.CancelPendingRequests();
            // The old client is disposed only when MessageHandler now differs from the handler it
            // was built with. If the handler is unchanged, the client is just dropped, so the
            // handler stays usable by the next client even when DisposeHandler is true.
            if (_clientHandler != _messageHandler)
                _client.Dispose();
            _client = null;
        }


        public void Dispose()
        {
            // The client is captured first because RejectCurrentClient clears the field. Disposing
            // the captured client afterwards releases it even when the handler was unchanged.
            var client = _client;
            RejectCurrentClient();
            if (client != null)
                client.Dispose();
        }
    }
}
