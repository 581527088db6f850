/*
 * Sends requests to one server url, as a POST form or a GET query, through coroutines started on
 * Co.instance. Each request carries an action name, a key that is the MD5 of a stored secret
 * followed by the first parameter, and the parameters numbered from 1. On completion, onSuccess
 * gets the response body or onError gets the error text. Console lines carry a running request id
 * and colour tags.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Mivoza
{
    public class Server
    {
        public static string url = "https://server.example/<URL_HERE>";
        public static string passwordKey = "<PASSWORD_KEY>";
        public static string ipKey = "<IP_KEY>";

        private static string postKey = "<POST_KEY>";
        private static string getKey = "<GET_KEY>";

        /// <summary>
        /// Shared across POST and GET, so every logged line can be matched to its request.
        /// </summary>
        private static int requestId;

        public static void Post(Action<string> onSuccess, Action<string> onError, string functionName, params string[] parameters)
        {
            Co.instance.StartCoroutine(DoPost(onSuccess, onError, functionName, parameters));
        }

        static IEnumerator DoPost(Action<string> onSuccess, Action<string> onError, string functionName, params string[] parameters)
        {
            WWWForm form = new WWWForm();
            form.AddField("paction", functionName);
            // Callers must pass at least one parameter, because the key hash reads parameters[0].
            form.AddField("pkey", MD5.Encrypt(postKey + parameters[0]));
            for (int i = 0; i < parameters.Length; i++)
            {
                // Fields are named p1, p2, and so on, in argument order.
                form.AddField("p" + (i + 1), parameters[i]);
            }

            requestId++;
            // Copied locally because other requests may increment the shared counter before this
            // one finishes.
            int id = requestId;
            string functionString = functionName + "(";
            for (int i = 0; i < parameters.Length; i++)
            {
                functionString += "\"" + parameters[i].Truncate(100) + "\"";
                if (i < parameters.Length - 1)
                    functionString += ", ";
            }
            functionString += ")";

            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                // Execution resumes only after the response or error arrives, so the "sent" log
                // line below is written at that point.
                yield return www.SendWebRequest();

                Debug.Log("(" + id + ") Network request sent ".Yellow() + functionString.White());

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log("(" + id + ") Network error for ".Red() + functionString + " : " + www.error);
                    onError(www.error);
                }
                else
                {
                    string result = www.downloadHandler.text;
                    Debug.Log("(" + id + ") Response received: ".Green() + Prettify(result.Truncate(10000)).White());
                    onSuccess(result);
                }
            }
        }

        /// <summary>
        /// Wraps each ± and &amp; in the logged text in colour tags.
        /// </summary>
        static string Prettify(string input)
        {
            return input.Replace("±", "±".Green()).Replace("&", "&".Green());
        }

        public static void Get(Action<string> onSuccess, Action<string> onError, string functionName, params string[] parameters)
        {
            Co.instance.StartCoroutine(DoGet(onSuccess, onError, functionName, parameters));
        }

        static IEnumerator DoGet(Action<string> onSuccess, Action<string> onError, string functionName, params string[] parameters)
        {
            GetVariables variables = new GetVariables();
            variables.AddField("gaction", functionName);
            // Same keying as POST, with the get secret and the g prefix. Callers must again pass
            // at least one parameter.
            variables.AddField("gkey", MD5.Encrypt(getKey + parameters[0]));
            for (int i = 0; i < parameters.Length; i++)
            {
                variables.AddField("g" + (i + 1), parameters[i]);
            }

            requestId++;
            int id = requestId;
            Debug.Log("(" + id + ") Sending message: ".Yellow() + Prettify(variables.url).White());

            // The query built by GetVariables is appended directly to the base url.
            using (UnityWebRequest www = UnityWebRequest.Get(url + variables.url))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log("(" + id + ") Network error for ".Red() + functionName + " : " + www.error);
                    onError(www.error);
                }
                else
                {
                    string result = www.downloadHandler.text;
                    Debug.Log("(" + id + ") Response received: ".Green() + Prettify(result.Truncate(10000)).White());
                    onSuccess(result);
                }
            }
        }

        /// <summary>
        /// Builds a query string. The first field gets "?" and each later one "&amp;", giving
        /// "?gaction=x&amp;gkey=…&amp;g1=…". Names and values are joined exactly as given.
        /// </summary>
        class GetVariables
        {
            public string url = "";

            public void AddField(string name, string value)
            {
                url += url.Length > 0 ? "&" : "?";
                url = url + name + "=" + value;
            }
        }
    }
}
