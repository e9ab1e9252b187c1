// The start program: `dotnet run --project host [data folder]`, then one input line at a time on stdin.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".piano-game");
        var lines = new BlockingCollection<string>();
        // A background thread reads stdin so the loop never blocks on input; at end of input it
        // marks the collection complete, which lets the loop exit.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        using var host = new GameHost(data);
        while (!UnityEngine.Application.quitRequested)
        {
            // Waits at most one frame's time for a line, so host.Frame still runs every frame when
            // no input arrives.
            if (lines.TryTake(out var line, (int)(GameHost.FrameSeconds * 1000)))
            {
                if (line.Trim() == "quit") break;
                Console.WriteLine("> " + line);
                var output = host.Command(line);
                // Empty output prints nothing; otherwise exactly one trailing newline ends it.
                if (output != "") Console.Write(output.EndsWith("\n") ? output : output + "\n");
            }
            else if (lines.IsCompleted) break;
            host.Frame();
        }
        return 0;
    }
}
