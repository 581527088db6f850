// Stand-in for UnityEngine.Networking's UnityWebRequest and DownloadHandler: never contacts a network. A request ends
// at once with the error "no network in the stand-in", unless UnityWebRequest.localHandler answers it.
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
        // (method, url, form fields or null) -> response text; a null answer is an error. Unset: every request fails.
        public static Func<string, string, IReadOnlyDictionary<string, string>, string> localHandler;

        string method, url;
        WWWForm form;

        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { method = "GET", url = uri };
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { method = "POST", url = uri, form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string answer = localHandler?.Invoke(method, url, form?.fields);
            if (answer == null)
            {
                isNetworkError = true;
                error = "no network in the stand-in";
            }
            else downloadHandler.text = answer;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }
}
