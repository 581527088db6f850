/*
 * Runs a save transfer round trip against TransferServer, which the constructor installs after
 * resetting the engine into a fresh temporary folder. Dispose sets UnityWebRequest.localHandler
 * back to null so the handler does not outlive the test. Printed captures console output while an
 * action runs plus three frames, and restores the console even if the action throws; the tests
 * read the transfer code and the results from that text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mivoza;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class ServerTests : IDisposable
{
    public ServerTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "server-" + Path.GetRandomFileName()));
        TransferServer.Install(); // as the player does at its start
    }

    public void Dispose() => UnityWebRequest.localHandler = null;

    internal static string Printed(Action act)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        // The frames run inside the try, so output from work that finishes over the next frames is
        // captured too.
        try { act(); Engine.Frames(3); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void ASavedGameUploadedUnderItsCodeComesBackForThatCode()
    {
        var saved = JsonUtility.ToJson(new SaveData.Profile { coins = 1234, daysPassed = 5 });
        PlayerPrefs.SetString("SaveData", saved);
        var transfer = new GameObject("Transfer").AddComponent<TestSaveTransfer>();

        // The code is taken from the printed upload message; the character class later rejects any
        // code holding a vowel.
        var code = Regex.Match(Printed(transfer.Transfer), "Use code ([A-Z]{5}) to retrieve!").Groups[1].Value;
        var retrieved = Printed(() => transfer.Retrieve(code));

        Assert.Matches("^[BCDFGHJKLMNPQRSTVWXYZ]{5}$", code);
        Assert.Contains("Retrieved save data successfully! " + saved + Environment.NewLine, retrieved);
    }

    [Fact]
    public void AnUnknownCodeEndsInTheErrorCallback()
    {
        string got = null, error = null;
        // BBBBB is never uploaded here, so the request is expected to end in the error callback
        // with the success value left null.
        SaveTransfer.GetData("BBBBB", s => got = s, e => error = e);
        Engine.Frames(3);

        Assert.Null(got);
        Assert.Contains("no save under code BBBBB", error);
    }
}
