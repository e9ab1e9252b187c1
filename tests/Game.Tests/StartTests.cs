using System.IO;
using UnityEngine;
using Xunit;
using static TestGame;

/// The start as a user sees it: the scene loads, LevelManager starts up and syncs with the server
/// stand-in, the title shows, and its start button goes on to the programs.
public class StartTests
{
    [Fact]
    public void Title_shows_after_start_up_and_start_goes_to_the_programs() => InFreshGame((host, data) =>
    {
        Assert.True(File.Exists(Path.Combine(data, "PlayerPrefs.json")) || Directory.GetFiles(data, "*", SearchOption.AllDirectories).Length > 0, "no saved data was created");
        Assert.NotNull(GameObject.Find("Panels/Title"));
        Assert.NotNull(GameObject.Find("Panels/Title/Button_Start"));
        Assert.Null(GameObject.Find("Panels/Products"));

        Assert.Equal("", host.Command("click Panels/Title/Button_Start"));
        host.Wait(0.2);

        Assert.NotNull(GameObject.Find("Panels/Products"));
        Assert.Null(GameObject.Find("Panels/Title"));
        Assert.Contains("Products", GameHost.Screen());
    });
}
