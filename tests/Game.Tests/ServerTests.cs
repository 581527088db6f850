using System.Collections.Generic;
using System.IO;
using Mivoza;
using StandIn;
using UnityEngine.Networking;
using Xunit;

public class ServerTests
{
    [Fact]
    public void ServerTalksToTheServerItsUrlSettingNames()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "server-" + Path.GetRandomFileName()));
        var requests = new List<(string method, string url, IReadOnlyDictionary<string, string> fields)>();
        // A plain stand-in server on this machine, answering each request it is sent.
        UnityWebRequest.localHandler = (method, url, fields) =>
        {
            requests.Add((method, url, fields));
            return "ok:" + method;
        };
        try
        {
            Server.url = "http://127.0.0.1/save-transfer";
            string posted = null, got = null, error = null;
            Server.Post(r => posted = r, e => error = e, "UploadData", "BCDFG", "{}");
            Server.Get(r => got = r, e => error = e, "GetData", "BCDFG");
            Engine.Frames(3);

            Assert.Equal("ok:POST", posted);
            Assert.Equal("ok:GET", got);
            Assert.Null(error);
            Assert.Equal("UploadData", requests[0].fields["paction"]);
            Assert.Equal("BCDFG", requests[0].fields["p1"]);
            Assert.StartsWith("http://127.0.0.1/save-transfer?gaction=GetData&gkey=", requests[1].url);
            Assert.EndsWith("&g1=BCDFG", requests[1].url);

            UnityWebRequest.localHandler = null; // no server answers: the request's error is handed on
            Server.Get(r => got = r, e => error = e, "GetData", "BCDFG");
            Engine.Frames(3);
            Assert.NotNull(error);
        }
        finally
        {
            UnityWebRequest.localHandler = null;
        }
    }
}
