// Stand-in for UnityEngine.Networking's UnityWebRequest and DownloadHandler: never contacts a network. A request ends
// at once with the error "no network in the stand-in", unless UnityWebRequest.localHandler (an in-process server such as
// stubs/TransferServer) answers it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        public string text { get; internal set; } = "";
        public void Dispose() { }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation { }

    public partial class UnityWebRequest : IDisposable
    {
        // (method, url, form fields or null) -> HTTP status and response text; a status of 400 or more is an HTTP error.
        // Unset: every request fails as if there were no network.
        public static Func<string, string, IReadOnlyDictionary<string, string>, (int status, string text)> localHandler;

        string method, url;
        WWWForm form;

        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { method = "GET", url = uri };
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { method = "POST", url = uri, form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (localHandler == null)
            {
                isNetworkError = true;
                error = "no network in the stand-in";
                return new UnityWebRequestAsyncOperation();
            }
            var (status, text) = localHandler(method, url, form?.fields);
            downloadHandler.text = text;
            isHttpError = status >= 400;
            if (isHttpError) error = $"HTTP {status}: {text}";
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }
}
