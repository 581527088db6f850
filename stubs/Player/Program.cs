// The stand-in Unity player: boots Game.dll as the player would and runs frames of the stand-in loop.
// Usage: dotnet run --project stubs/Player -- [--frames N] [--scene NAME] [--data DIR]
using System;
using System.IO;
using System.Reflection;
using StandIn;

static class Program
{
    static int Main(string[] args)
    {
        int frames = 300;
        string scene = "Title Screen", data = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[i + 1]); break;
                case "--scene": scene = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
            }
        }
        data ??= Path.Combine(Path.GetTempPath(), "standin-player-" + Guid.NewGuid().ToString("N"));
        Engine.Reset(data);
        TransferServer.Install();
        Engine.Boot(Assembly.Load("Game"), scene);
        for (int f = 0; f < frames && !Engine.quitRequested; f++)
        {
            try { Engine.Frame(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
        return 0;
    }
}
