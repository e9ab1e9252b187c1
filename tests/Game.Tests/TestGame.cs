using System;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// What the tests share: a start of the game in a new data folder, waits in frames, what the screen shows.
static class TestGame
{
    /// The text of the active object at path, or null.
    public static string Text(string path) => GameObject.Find(path)?.GetComponent<TMP_Text>()?.text;

    /// Runs frames until done or the seconds have passed; whether it is done.
    public static bool WaitFor(GameHost host, Func<bool> done, double seconds = 20)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < until) host.Wait(0.02);
        return done();
    }

    /// A new data folder, deleted afterwards.
    public static void InDataFolder(Action<string> job)
    {
        string data = Path.Combine(Path.GetTempPath(), "piano-test-" + Guid.NewGuid().ToString("N"));
        try { job(data); }
        finally { try { Directory.Delete(data, true); } catch (IOException) { } }
    }

    /// A start of the program on the data folder, once its start-up sync with the server stand-in is done.
    public static GameHost Start(string data)
    {
        var host = new GameHost(data);
        bool synced = WaitFor(host, () => GameDataManager.m_game_data.PlayerId > 0);
        if (!synced) host.Dispose();
        Assert.True(synced, "the start-up sync with the server stand-in did not finish");
        return host;
    }

    /// A start of the program on a new data folder.
    public static void InFreshGame(Action<GameHost, string> job) => InDataFolder(data =>
    {
        using var host = Start(data);
        job(host, data);
    });

    /// The server's announcement, shown on the title once the program update is in, closed with its button.
    public static void CloseAnnouncement(GameHost host)
    {
        Assert.True(WaitFor(host, () => GameDataManager.m_product.Version == 2 && GameObject.Find("AlertCanvas/MessageBox") != null), "no announcement");
        host.Command("click AlertCanvas/MessageBox/Button_Play");
    }
}
