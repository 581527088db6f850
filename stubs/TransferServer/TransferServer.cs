// Stand-in for the game's save-transfer server (the script at the url Mivoza.SaveTransfer names): it keeps each uploaded
// save under its code, in memory, and hands it back for that code. Reached in-process through UnityWebRequest.localHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

namespace StandIn
{
    public static class TransferServer
    {
        static readonly Dictionary<string, string> saves = new Dictionary<string, string>();

        // Every web request the game sends now reaches this server (the player does this at its start), which holds no save yet.
        public static void Install()
        {
            saves.Clear();
            UnityWebRequest.localHandler = Answer;
        }

        // "UploadData" is a form post (paction, then p1 the code and p2 the save); "GetData" a query (gaction, then g1 the code).
        static (int status, string text) Answer(string method, string url, IReadOnlyDictionary<string, string> fields)
        {
            if (method == "POST" && fields != null && fields.GetValueOrDefault("paction") == "UploadData"
                && fields.TryGetValue("p1", out var code) && fields.TryGetValue("p2", out var save))
            {
                saves[code] = save;
                return (200, "saved under " + code);
            }
            var query = Query(url);
            if (method == "GET" && query.GetValueOrDefault("gaction") == "GetData" && query.TryGetValue("g1", out code))
                return saves.TryGetValue(code, out save) ? (200, save) : (404, "no save under code " + code);
            return (400, "not a request this server knows");
        }

        static Dictionary<string, string> Query(string url)
        {
            int mark = url.IndexOf('?');
            if (mark < 0) return new Dictionary<string, string>();
            return url.Substring(mark + 1).Split('&').Select(pair => pair.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
        }
    }
}
