/*
 * Returns a new Android-native HTTP message handler on each call, for building an HttpClient.
 */
using System;
using System.Net.Http;
using Xamarin.Android.Net;

namespace cymeNo.Services
{
    public class HttpsClientHandlerService
    {
        public HttpMessageHandler GetPlatformMessageHandler()
        {
            var handler = new AndroidMessageHandler();
            return handler;
        }
    }
}
