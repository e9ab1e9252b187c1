using System;
using System.IO;
using UnityEngine;
using Xunit;

/// The start as a user sees it: the scene loads, LevelManager starts up and syncs with the server
/// stand-in, the title shows, and its start button goes on to the programs.
public class StartTests
{
    [Fact]
    public void Title_shows_after_start_up_and_start_goes_to_the_programs()
    {
        string data = Path.Combine(Path.GetTempPath(), "piano-start-" + Guid.NewGuid().ToString("N"));
        try
        {
            using var host = new GameHost(data);
            var until = DateTime.UtcNow.AddSeconds(20);
            while (GameDataManager.m_game_data.PlayerId <= 0 && DateTime.UtcNow < until) host.Wait(0.1);

            Assert.True(GameDataManager.m_game_data.PlayerId > 0, "the start-up sync with the server stand-in did not finish");
            Assert.True(File.Exists(Path.Combine(data, "PlayerPrefs.json")) || Directory.GetFiles(data, "*", SearchOption.AllDirectories).Length > 0, "no saved data was created");
            Assert.NotNull(GameObject.Find("Panels/Title"));
            Assert.NotNull(GameObject.Find("Panels/Title/Button_Start"));
            Assert.Null(GameObject.Find("Panels/Products"));

            Assert.Equal("", host.Command("click Panels/Title/Button_Start"));
            host.Wait(0.2);

            Assert.NotNull(GameObject.Find("Panels/Products"));
            Assert.Null(GameObject.Find("Panels/Title"));
            Assert.Contains("Products", GameHost.Screen());
        }
        finally
        {
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
