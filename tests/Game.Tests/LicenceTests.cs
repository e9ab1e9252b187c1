using Assets.Code;
using UnityEngine;
using Xunit;
using static TestGame;

/// The licence stays in force: levels past the free ones are refused unpaid, and a product key is
/// judged by the game's own local check and by the licence stand-in, which refuses every key.
public class LicenceTests
{
    [Fact]
    public void A_level_past_the_free_ones_is_refused_unpaid_with_the_message_or_the_buy_panel()
    {
        InFreshGame((host, _) =>
        {
            CloseAnnouncement(host);
            host.Command("click Panels/Title/Button_Start");
            host.Command("click Panels/Products/Button_Next");
            host.Command("click Panels/Character_List/m_character_slots_content/Slot_Character(Clone)");
            host.Wait(0.3);
            Assert.NotNull(GameObject.Find("LevelMap/Map"));
            Assert.False(LevelManager.is_fullgame_purchased());

            int free = GameDataManager.m_product.NumOfFreeLevels;
            Assert.True(GameDataManager.m_all_levels.Count > free, "the program has no level past the free ones");
            string Button(int index) => $"LevelMap/Map/Biome_{index / GameScene.ButtonsPerBiome + 1}/LevelButton_{index + 1}";

            // The last free level is only locked for a new player: no message.
            Assert.Equal("", host.Command("click " + Button(free - 1)));
            Assert.Null(GameObject.Find("AlertCanvas/MessageBox"));

            // The first level past the free ones: a player far from it gets the message.
            Assert.Equal("", host.Command("click " + Button(free)));
            Assert.Equal("Level not included in the free version", Text("AlertCanvas/MessageBox/m_title"));
            Assert.Null(GameObject.Find("Panels/BuyFullVersionPC"));
            host.Command("click AlertCanvas/MessageBox/Button_OK");

            // A player who has finished every free level goes to the buy panel instead.
            GameDataManager.m_product_game_data.highest_levelIndex_finished_memory = free - 1;
            Assert.Equal("", host.Command("click " + Button(free)));
            Assert.NotNull(GameObject.Find("Panels/BuyFullVersionPC"));
            Assert.Null(GameObject.Find("LevelMap"));
            Assert.False(LevelManager.is_fullgame_purchased());
        });
    }

    [Fact]
    public void A_typed_key_fails_the_local_check_and_the_licence_stand_in_refusal_reaches_the_player()
    {
        InFreshGame((host, _) =>
        {
            const string key = "AB1CDEFGH2JKLM3NPQR4STUV5";
            Assert.False(JUtilities.check_ProductKey_numbers(JUtilities.convert_productKeyStr_to_numbers(key), 15), "the test key must fail the local check");
            const string status = "AlertCanvas/ProductKey_Popup/m_status_text";

            Assert.Equal("", host.Command("click Panels/Title/Button_ProductKey"));
            Assert.NotNull(GameObject.Find("AlertCanvas/ProductKey_Popup"));
            for (int i = 0; i < 5; i++) host.Command($"type AlertCanvas/ProductKey_Popup/Input_{i + 1} {key.Substring(i * 5, 5)}");
            Assert.Equal("25/25", Text("AlertCanvas/ProductKey_Popup/Progress/Text"));
            Assert.Equal("Invalid Product Key  ☹", Text(status));

            // Behind the local check: the popup's own server request with this key.
            var license = JProductLicense.Instance;
            license.StartCoroutine(license.call_webservice_check_productKey(key, GameDataManager.m_game_data.PlayerId));
            WaitFor(host, () => Text(status) != "Invalid Product Key  ☹");
            Assert.Equal("This product key is not valid.", Text(status));
            Assert.False(LevelManager.is_fullgame_purchased());
            Assert.True(string.IsNullOrEmpty(GameDataManager.m_game_data.ProductKey));
            Assert.NotNull(GameObject.Find("AlertCanvas/ProductKey_Popup/Button_Buy"));
        });
    }

    [Fact]
    public void Back_from_the_buy_panel_on_a_new_game_returns_to_the_title_under_the_key_popup()
    {
        InFreshGame((host, _) =>
        {
            CloseAnnouncement(host);
            host.Command("click Panels/Title/Button_ProductKey");
            Assert.Equal("", host.Command("click AlertCanvas/ProductKey_Popup/Button_Buy"));
            Assert.NotNull(GameObject.Find("Panels/BuyFullVersionPC"));
            Assert.Equal("", host.Command("click Panels/BuyFullVersionPC/Button_Back"));
            Assert.NotNull(GameObject.Find("Panels/Title"));
            Assert.Null(GameObject.Find("Panels/Character_Select"));
            host.Command("click Panels/Title/Button_Start");
            Assert.NotNull(GameObject.Find("Panels/Products"));
        });
    }
}
