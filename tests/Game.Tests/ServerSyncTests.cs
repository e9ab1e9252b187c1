/*
 * Drives the game against a local game server and checks what reaches the player. A fresh start
 * syncs the programs, brings the announcement message box and downloads the backing track. The
 * Downloads screen lists programs, filters them by the search text and installs the ticked free
 * ones. A paid program asks for a product key, and a download with the server stopped installs
 * nothing. Each test starts from a new data folder through InFreshGame.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

/// The game's programs with the server stand-in, as a user meets them: the sync at start, the
/// Downloads screen (list, search, download), the announcement, the backing track, and what keeps
/// a program from being installed.
public class ServerSyncTests
{
    /// <summary>
    /// The parent of the Downloads rows; rows are found under it by their prefab clone name or by
    /// #index.
    /// </summary>
    const string Rows = "Panels/Downloads/m_programs_content";

    [Fact]
    public void Start_syncs_the_programs_and_Downloads_installs_a_chosen_one() => InFreshGame((host, data) =>
    {
        // WaitFor keeps running frames until the product is at version 2 and the message box is
        // shown, because the sync runs in the background.
        Assert.True(WaitFor(host, () => GameDataManager.m_product.Version == 2 && GameObject.Find("AlertCanvas/MessageBox") != null));
        Assert.Equal(1, GameDataManager.m_product.ProductId);   // the server's update of the built-in program replaced the local default
        Assert.Contains("\"New programs", GameHost.Screen());    // the announcement, as a message box
        host.Command("click AlertCanvas/MessageBox/Button_Play");
        host.Command("click Panels/Title/Button_Start");
        Assert.Contains("\"Street Starter\"", GameHost.Screen());
        // The backing track of the built-in program is written under the test's data folder.
        Assert.True(WaitFor(host, () => File.Exists(Path.Combine(data, "LocalDevelopment", "Assets", "street_groove_C_Major_BPM60.wav"))));

        host.Command("click Panels/Products/m_content_gobj/m_slot_add_prefab(Clone)");
        // The rows are filled after the list arrives from the server, so the test waits for at
        // least two.
        Assert.True(WaitFor(host, () => GameObject.Find(Rows).transform.childCount >= 2));
        Assert.Contains("\"Classics Collection\"", GameHost.Screen());
        host.Command("type Panels/Downloads/Input_Search folk");
        var screen = GameHost.Screen();
        Assert.Contains("\"Folk Tunes\"", screen);
        Assert.DoesNotContain("\"Classics Collection\"", screen);

        // After the folk search the first row found is Folk Tunes, the free program.
        host.Command($"click {Rows}/m_program_row_prefab(Clone)/Toggle_Program");
        host.Command("click Panels/Downloads/Button_Download");
        Assert.True(WaitFor(host, () => GameDataManager.m_game_data.current_product_id == 2));
        // Installing program 2 makes it the current one, so the level list is its two songs.
        Assert.Equal(new[] { "Hot Cross Buns", "Ode to Joy" }, GameDataManager.m_all_levels.Select(l => l.Title));
        Assert.NotNull(GameObject.Find("Panels/Products/m_content_gobj/Slot_Product_2"));
        Assert.Contains("\"1 Program was downloaded successfully\"", GameHost.Screen());

        // The server removes a program this player doesn't have: the one in use stays.
        Assets.Code.LevelManager.Instance.remove_products_according_to_server_result(new List<int> { 3 }, new List<Assets.Code.Product_data>());
        Assert.Equal(2, GameDataManager.m_game_data.current_product_id);
        // The downloaded program comes before the built-in one, and removing the unowned id 3
        // leaves both.
        Assert.Equal(new[] { 2, 1 }, GameDataManager.m_game_data.product_descriptions.Select(p => p.ProductId));
    });

    [Fact]
    public void A_row_that_showed_the_paid_program_ticks_a_free_one_after_the_search_changes() => InFreshGame((host, _) =>
    {
        CloseAnnouncement(host);
        host.Command("click Panels/Title/Button_Start");
        host.Command("click Panels/Products/m_content_gobj/m_slot_add_prefab(Clone)");
        Assert.True(WaitFor(host, () => GameObject.Find(Rows).transform.childCount >= 2));

        host.Command("type Panels/Downloads/Input_Search classics");
        // The row first shows Classics Collection, which is paid, so its toggle stays off and the
        // key message appears.
        host.Command($"click {Rows}/m_program_row_prefab(Clone)/Toggle_Program");
        Assert.Contains("Toggle_Program [off]", GameHost.Screen());
        Assert.Contains("\"Product key needed\"", GameHost.Screen());
        host.Command("click AlertCanvas/MessageBox/Button_OK");

        // The search reuses the same row object for another program, so its toggle must follow the
        // new program and not the earlier refusal.
        host.Command("type Panels/Downloads/Input_Search folk");   // the same pooled row, now Folk Tunes
        host.Command($"click {Rows}/m_program_row_prefab(Clone)/Toggle_Program");
        Assert.Contains("Toggle_Program [on]", GameHost.Screen());
        Assert.Null(GameObject.Find("AlertCanvas/MessageBox"));
        host.Command("click Panels/Downloads/Button_Download");
        Assert.True(WaitFor(host, () => GameDataManager.m_game_data.current_product_id == 2));
    });

    [Fact]
    public void A_paid_program_asks_for_a_product_key_and_a_failed_sync_installs_nothing()
    {
        var log = new List<string>();
        // The lock guards the list, since WaitFor reads it while log messages are added.
        Application.LogCallback collect = (text, stack, type) => { lock (log) log.Add(text); };
        Application.logMessageReceived += collect;
        try
        {
            InFreshGame((host, _) =>
            {
                CloseAnnouncement(host);
                host.Command("click Panels/Title/Button_Start");
                host.Command("click Panels/Products/m_content_gobj/m_slot_add_prefab(Clone)");
                Assert.True(WaitFor(host, () => GameObject.Find(Rows).transform.childCount >= 2));

                host.Command($"click {Rows}/#2");   // Classics Collection needs a product key
                Assert.Contains("\"Product key needed\"", GameHost.Screen());
                host.Command("click AlertCanvas/MessageBox/Button_OK");

                // With the server stopped, the download's sync fails and must leave the installed
                // programs as they were.
                host.StopGameServer();
                host.Command($"click {Rows}/m_program_row_prefab(Clone)/Toggle_Program");   // Folk Tunes, free
                host.Command("click Panels/Downloads/Button_Download");
                Assert.True(WaitFor(host, () => { lock (log) return log.Any(l => l.Contains("Failed to sync products. host=https://localhost:44309")); }));
                // Only the built-in program is installed and it stays current.
                Assert.Equal(new[] { 1 }, GameDataManager.m_game_data.product_descriptions.Select(p => p.ProductId));
                Assert.Equal(1, GameDataManager.m_game_data.current_product_id);
            });
        }
        finally { Application.logMessageReceived -= collect; }
    }
}
