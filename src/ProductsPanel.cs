/*
 * Shows one card per product description in a scrolling content area, plus an add card at the end,
 * and lets the user pick the current product or delete or reset one through a popup.
 * build_product_panel returns the old cards to a shared pool, draws new ones and writes each
 * product id into the card's name. Every click handler later climbs from the clicked object to
 * that name and parses the id back out. One field, m_popup_delete_productId, carries the product
 * chosen in the popup to the delete and reset handlers, and -1 there means no product is pending.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class ProductsPanel : MonoBehaviour
{
    public GameObject m_netflix_panel;

    public GameObject m_slot_product_prefab;
    public GameObject m_slot_add_prefab;
    public GameObject m_slot_locked_prefab;
    public GameObject m_content_gobj;

    public GameObject m_loading_panel;
    /// <summary>
    /// The add card is created once in Start and is not pooled; each call to build_product_panel
    /// moves it behind the product cards.
    /// </summary>
    GameObject m_slot_add_gobj;

    public static ProductsPanel Instance;
    public GameObject m_characters_panel;

    [SerializeField] GameObject m_popup_delete_product_gobj;
    [SerializeField] TMP_Text m_popup_delete_product_title_text;
    [SerializeField] GameObject m_remove_button;
    [SerializeField] GameObject m_remove_text;
    [SerializeField] TMP_Text m_keep_program_button_text;
    [SerializeField] GameObject m_builtIn_text_gobj;

    /// <summary>
    /// Holds the cards drawn by the last call to build_product_panel; the focus-setting and
    /// focus-restoring steps loop over this list.
    /// </summary>
    public List<GameObject> m_product_slot_gobjs = new List<GameObject>();
    /// <summary>
    /// Other code sets this when the product data changes; OnEnable rebuilds only when it is true,
    /// and build_product_panel clears it.
    /// </summary>
    [HideInInspector]
    public bool m_need_to_rebuild_product_panel;

    public void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The add card must exist before build_product_panel runs, because that method moves it to
        // the end of the content list.
        m_slot_add_gobj = Instantiate(m_slot_add_prefab);
        m_slot_add_gobj.transform.SetParent(m_content_gobj.transform, false);

        JUtilities.AddEventTriggerListener(m_slot_add_gobj, EventTriggerType.PointerClick, product_add_was_clicked);

        build_product_panel();

        // The delete popup starts hidden; only product_vertical_ellipsis_icon_pressed opens it.
        m_popup_delete_product_gobj.SetActive(false);
    }

    private void OnEnable()
    {
        LeftPanel.show_left_panel(false);

        if (m_need_to_rebuild_product_panel)
        {
            build_product_panel();
        }
    }

    private void Update()
    {
        // This check runs every frame, and next_button_pressed is registered again whenever
        // LeftPanel doesn't have it, so pressing C and E on the keyboard works like the next
        // button while this panel is enabled.
        if (!LeftPanel.is_WaitKeysPressed_callback_registered(next_button_pressed))
        {
            LeftPanel.wait_for_keys_pressed_event(next_button_pressed, The12NotesEnum.C, The12NotesEnum.E);
        }

        // Asks JPianoSounds every frame to preload clips for the selected sound, passing 4.
        JPianoSounds.preload_some_audio_clips(GameDataManager.m_game_data.selected_sound, 4);
    }

    public void build_product_panel()
    {
        // Cleared here so OnEnable skips the rebuild unless someone sets the flag again.
        m_need_to_rebuild_product_panel = false;

        // Old cards go back to the pool under the same key that add_product_slot_to_panel draws
        // from, so cards are reused rather than created on every rebuild.
        JUtilities.JGobjPool.return_gobj_to_pool(m_product_slot_gobjs, "product_slots_queue");

        // This 1-based position is shown on each card's badge; it advances for every description,
        // even when no card could be drawn for it.
        int product_count = 1;
        foreach (ProductDescription desc in GameDataManager.m_game_data.product_descriptions)
        {
            bool selected = GameDataManager.m_game_data.current_product_id == desc.ProductId;
            // Stays -1 unless this is the current product and a leading player exists; with -1 the
            // card shows only the level count.
            int leading_SubPlayer_level_reached = -1;
            if(selected)
            {
                int player_index = CharacterSelectScript.find_leading_player();
                if(player_index>=0)
                {
                    // Example: highest_levelIndex_finished 4 gives 6, which is shown as "6/[N]".
                    // An index of -1 gives 1, which still passes the >= 1 test in
                    // add_product_slot_to_panel.
                    leading_SubPlayer_level_reached = GameDataManager.m_product_game_data.subPlayers[player_index].highest_levelIndex_finished + 2;
                }
            }

            var slot_gobj = add_product_slot_to_panel(desc, selected, product_count, leading_SubPlayer_level_reached);

            if (slot_gobj != null)
                m_product_slot_gobjs.Add(slot_gobj);

            product_count++;
        }

        // Keeps the add card after all the product cards.
        m_slot_add_gobj.transform.SetAsLastSibling();
    }

    GameObject add_product_slot_to_panel(ProductDescription desc, bool selected, int product_count, int leading_SubPlayer_level_reached)
    {
        // When the pool returns null, the caller leaves this product out of m_product_slot_gobjs.
        GameObject slot_product_gobj = JUtilities.JGobjPool.get_gobj_from_pool(m_slot_product_prefab, "product_slots_queue");
        
        if (slot_product_gobj == null)
            return null;

        // The product id in this name is the only link from a card back to its product;
        // get_selected_productId parses it, so the "Slot_Product_" prefix must not change.
        slot_product_gobj.name = $"Slot_Product_{desc.ProductId}";
        // Passing false keeps the card's local layout values instead of its world position under
        // the new parent.
        slot_product_gobj.transform.SetParent(m_content_gobj.transform, false);

        string title = GameDataManager.make_string_in_user_note_naming(desc.Title);
        string description = GameDataManager.make_string_in_user_note_naming(desc.Description);

        JUtilities.set_GameObject_son_text(slot_product_gobj, "CourseTitle", title);
        JUtilities.set_GameObject_son_text(slot_product_gobj, "CourseDescription", description);
        JUtilities.setActive_GameObject_son(slot_product_gobj, "Frame_Focus", selected);
        JUtilities.set_GameObject_son_text(slot_product_gobj, "Text_Level", product_count.ToString());
        Assets.Code.PlayerCharacters.set_badge_number_font(slot_product_gobj, product_count);

        var rate_gobj = JUtilities.GameObject_get_son(slot_product_gobj, "Rate");

        // Built-in products get an orange frame and a yellow badge, which turns on the filled
        // level badge; add-ons get green with a blue badge, so that badge is hidden.
        if (desc.is_default_product)
        {
            set_product_slot_color(slot_product_gobj, Assets.Code.PlayerCharacters.CharacterColor.Orange, 
                Assets.Code.PlayerCharacters.CharacterBadgeColor.Yellow, Assets.Code.PlayerCharacters.CharacterSliderColor.Yellow);
            JUtilities.set_GameObject_son_text(slot_product_gobj, "Text_Rate", "JaldeRix");

            JUtilities.AddEventTriggerListener(rate_gobj, EventTriggerType.PointerClick, jaldeRix_builtIn_rect_was_clicked);
        }
        else
        {
            set_product_slot_color(slot_product_gobj, Assets.Code.PlayerCharacters.CharacterColor.Green, 
                Assets.Code.PlayerCharacters.CharacterBadgeColor.Blue, Assets.Code.PlayerCharacters.CharacterSliderColor.Green);
            JUtilities.set_GameObject_son_text(slot_product_gobj, "Text_Rate", "add-on");
            JUtilities.AddEventTriggerListener(rate_gobj, EventTriggerType.PointerClick, addon_rect_was_clicked);
        }

        if (desc.NumOfLevels > 0)
        {
            // Progress is shown only on the selected card: level 6 of a 20-level product reads
            // "6/[20]", and other cards read "[20]". When NumOfLevels is 0, Text_Exp is not
            // written at all.
            if (selected && leading_SubPlayer_level_reached>=1)
            {
                JUtilities.set_GameObject_son_text(slot_product_gobj, "Text_Exp", $"{leading_SubPlayer_level_reached}/[{desc.NumOfLevels}]");
            }
            else
            {
                JUtilities.set_GameObject_son_text(slot_product_gobj, "Text_Exp", $"[{desc.NumOfLevels}]");
            }
        }

        // Clicking the whole card selects the product; clicking the Icon child opens the
        // delete/reset popup.
        JUtilities.AddEventTriggerListener(slot_product_gobj, EventTriggerType.PointerClick, product_slot_was_clicked);

        GameObject icon_gobj = JUtilities.GameObject_get_son_recursive(slot_product_gobj, "Icon");
        if (icon_gobj == null)
        {
            Debug.LogError($"Icon gobj not found in product slot. productId={desc.ProductId} product name={desc.Title}");
        }
        else
        {
            JUtilities.AddEventTriggerListener(icon_gobj, EventTriggerType.PointerClick, product_vertical_ellipsis_icon_pressed);
        }

        return slot_product_gobj;
    }

    void addon_rect_was_clicked(BaseEventData data)
    {
        MessageBox.Show("Add-on program", "This is an add-on program that was downloaded and added. " +
            "You can create your own program. Take a sheet of music that you want to learn, " +
            "break it into manageable levels, and you will have your own JaldeRix game that will teach you your favorite song! For more details go to www.learnpiano.example"
            );
    }

    void jaldeRix_builtIn_rect_was_clicked(BaseEventData data)
    {
        MessageBox.Show("JaldeRix built-in program", "This is a built-in program by JaldeRix. However, you can download many more programs. " +
            "Click on the plus sign or card and select other musical programs created by the community. You can even create your own program. " +
            "Take a sheet of music that you want to learn, break it into manageable levels, and you will have your own JaldeRix game that will teach you your favorite song! For more details go to www.learnpiano.example"
            );
    }

    /// <summary>
    /// Sprites and colors are looked up by casting each enum to an array index, so the enum order
    /// must match the order of the arrays in PlayerCharacters.
    /// </summary>
    static void set_product_slot_color(GameObject slot, Assets.Code.PlayerCharacters.CharacterColor color, Assets.Code.PlayerCharacters.CharacterBadgeColor bage_color, 
        Assets.Code.PlayerCharacters.CharacterSliderColor slider_color)
    {
        // Card frame
        JUtilities.set_GameObject_sprite(slot, Assets.Code.PlayerCharacters.Instance.m_characters_frames[(int)color]);

        // Card frame glow
        JUtilities.set_GameObject_son_image_color(slot, "Glow", Assets.Code.PlayerCharacters.Instance.m_frame_colors[(int)color]);

        // level_bage_icon_filled  - Yellow for JaldeRix programs, but does not exist for players
        if(bage_color==Assets.Code.PlayerCharacters.CharacterBadgeColor.Yellow)
        {
            // Only the yellow badge shows Level_Full, and only built-in products pass yellow.
            JUtilities.setActive_GameObject_son_recursive(slot, "Level_Full", true);
        }
        else
        {
            JUtilities.setActive_GameObject_son_recursive(slot, "Level_Full", false);
        }

        // Slider fill
        JUtilities.set_GameObject_sprite(JUtilities.GameObject_get_son_recursive(slot, "Fill"), Assets.Code.PlayerCharacters.Instance.m_slider_fill[(int)slider_color]);

    }

    public void back_button_was_pressed()
    {
        PanelsManager.switch_panels(this.gameObject, m_netflix_panel);
    }

    public void next_button_pressed()
    {
        // Goes to character selection while no first sub-player has been chosen for the product,
        // and to m_netflix_panel otherwise; both calls push this panel onto the back history.
        if (GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet)
        {
            PanelsManager.switch_panels(this.gameObject, m_characters_panel);
        }
        else
        {
            PanelsManager.switch_panels(this.gameObject, m_netflix_panel);
        }
    }

    public void product_add_was_clicked(BaseEventData eventData)
    {
        go_to_downloads_panel();
    }

    public void go_to_downloads_panel()
    {
        J_sound_manager.do_mouse_click();

        Assets.Code.LevelManager.switch_to_Panels("Downloads");
    }

    void product_vertical_ellipsis_icon_pressed(BaseEventData eventData)
    {
        LeftPanel.show_press_C_and_E_text(false);

        J_sound_manager.do_mouse_click();

        // The raycast may hit any child of the card, so the search climbs the parents until it
        // finds a name that starts with "Slot_Product_".
        GameObject slot_product_gobj = JUtilities.get_gobj_parent_recursive(((PointerEventData)eventData).pointerCurrentRaycast.gameObject, "Slot_Product_");
        int productId = get_selected_productId(slot_product_gobj);
        // An id of 0 or less means the card couldn't be resolved, and the popup stays closed.
        if (productId <= 0)
            return;

        var product = Assets.Code.LevelManager.get_product_description(productId);
        if (product == null)
        {
            Debug.LogError($"ProductDescription not found for productId={productId}");
            return;
        }

        m_popup_delete_product_title_text.text = "Program: " + product.Title;
        // Built-in products can't be removed: the remove controls are hidden, and the keep button
        // reads Cancel.
        if (product.is_default_product)
        {
            m_remove_button.SetActive(false);
            m_remove_text.SetActive(false);

            m_keep_program_button_text.text = "Cancel";
            m_builtIn_text_gobj.SetActive(true);
        }
        else
        {
            m_remove_button.SetActive(true);
            m_remove_text.SetActive(true);

            m_keep_program_button_text.text = "Keep Program";
            m_builtIn_text_gobj.SetActive(false);
        }

        // Stored for the delete and reset handlers, which run later from the popup's buttons.
        m_popup_delete_productId = productId;
        m_popup_delete_product_gobj.SetActive(true);
    }

    public void popupDeleteProduct_closed()
    {
        // -1 means no product is pending, so a later delete or reset call logs an error and
        // returns.
        m_popup_delete_productId = -1;
        J_sound_manager.do_mouse_click();

        m_popup_delete_product_gobj.SetActive(false);
        LeftPanel.show_press_C_and_E_text(true);
    }

    public void popupDeleteProduct_delete_was_selected()
    {
        J_sound_manager.do_mouse_click();

        if (m_popup_delete_productId <= 0)
        {
            Debug.LogError($"popupDeleteProduct_delete_was_selected() m_popup_delete_productId <= 0");
            return;
        }

        int productId = m_popup_delete_productId;

        var mgr = Assets.Code.LevelManager.Instance;

        // Deletion goes through remove_products_according_to_server_result, with this product as
        // the only entry in the failed-id list and an empty list of added products.
        List<int> failed_product_ids = new();
        failed_product_ids.Add(productId);
        List<Assets.Code.Product_data> added_products_data = new();

        var res = mgr.remove_products_according_to_server_result(failed_product_ids, added_products_data);

        // Only on success is the popup closed, the master game data saved and the cards rebuilt;
        // on failure the popup stays open with the same product pending.
        if (res)
        {
            m_popup_delete_productId = -1;
            m_popup_delete_product_gobj.SetActive(false);

            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

            build_product_panel();

            LeftPanel.show_press_C_and_E_text(true);
        }
        else
        {
            Debug.LogError($"Failed to delete productId {productId}");
        }

    }

    public void popupDeleteProduct_reset_was_selected()
    {
        // The reset runs only after the user confirms, because MessageBox calls
        // popupDeleteProduct_reset_was_selected2 as its callback.
        MessageBox.Show("Are you sure ?", $"The program will be reset to its initial state, as if it were being played for the first time. " +
            $"All achievements will be lost. This action is typically unnecessary, as new players can be added without resetting the program, " +
            $"and levels for specific players can be locked or unlocked from the Settings window without needing to reset the program.", popupDeleteProduct_reset_was_selected2);
    }

    /// <summary>
    /// The int argument is not read. The product description is fetched before the session file is
    /// deleted, so its title can still appear in the final message.
    /// </summary>
    void popupDeleteProduct_reset_was_selected2(int dummy)
    {
        J_sound_manager.do_mouse_click();

        if (m_popup_delete_productId <= 0)
        {
            Debug.LogError($"popupDeleteProduct_delete_was_selected() m_popup_delete_productId <= 0");
            return;
        }

        var product = Assets.Code.LevelManager.get_product_description(m_popup_delete_productId);

        // When the reset product is the current one, its progress in memory is replaced with a new
        // object and the map is updated, so old progress isn't shown.
        if(m_popup_delete_productId == GameDataManager.m_game_data.current_product_id)
        {
            GameDataManager.m_product_game_data = new();
            Mirelix.MapController.update_map();
        }

        Assets.Code.LevelManager.delete_product_session_file(m_popup_delete_productId);

        m_popup_delete_productId = -1;
        m_popup_delete_product_gobj.SetActive(false);

        LeftPanel.show_press_C_and_E_text(true);

        MessageBox.Show($"Program {product.Title} was reset", "The program was reset to its initial state. You can start again from the beginning");
    }

    public void product_slot_was_clicked(BaseEventData eventData)
    {
        J_sound_manager.do_mouse_click();

        GameObject slot_product_gobj = JUtilities.get_gobj_parent_recursive(((PointerEventData)eventData).pointerCurrentRaycast.gameObject, "Slot_Product_");
        int productId = get_selected_productId(slot_product_gobj);

        if (productId <= 0)
            return;

        // Clicking the product that is already current does nothing.
        if (productId == GameDataManager.m_game_data.current_product_id)
            return;

        // Focus moves to the clicked card before the switch is tried; if the switch fails,
        // set_focus_frame_on_currently_used_product puts it back on the current product.
        foreach (var gobj in m_product_slot_gobjs)
        {
            JUtilities.setActive_GameObject_son(gobj, "Frame_Focus", false);
        }
        
        JUtilities.setActive_GameObject_son(slot_product_gobj, "Frame_Focus", true);

        // The product's data is loaded and passed to switch_currently_used_product, and its bool
        // result decides between the success path and the failure path.
        if(GameDataManager.switch_currently_used_product(GameDataManager.LoadGameDataJson_product(productId)))
        {
            Set_slider_text_with_leading_players_level_reached(slot_product_gobj, productId);

            J_sound_manager.play_sound("Unlocked 2");
        }
        else
        {
            J_sound_manager.play_sound("Debuff_Power Down 40");

            set_focus_frame_on_currently_used_product();
        }
    }

    static void Set_slider_text_with_leading_players_level_reached(GameObject selected_product_slot_gobj, int productId)
    {
        // Uses the same +2 rule as build_product_panel; a highest finished index of 0 shows
        // "2/[N]".
        int player_index = CharacterSelectScript.find_leading_player();

        if (player_index < 0)
        {
            Debug.LogError($"leading_player_index <0 productId={productId}");
            return;
        }

        int leading_SubPlayer_level_reached = GameDataManager.m_product_game_data.subPlayers[player_index].highest_levelIndex_finished + 2;

        var product = Assets.Code.LevelManager.get_product_description(productId);
        if (product == null)
        {
            Debug.LogError($"ProductDescription not found for productId={productId}");
            return;
        }

        JUtilities.set_GameObject_son_text(selected_product_slot_gobj, "Text_Exp", $"{leading_SubPlayer_level_reached}/[{product.NumOfLevels}]");
    }

    void set_focus_frame_on_currently_used_product()
    {
        foreach (var gobj in m_product_slot_gobjs)
        {
            // Focus is worked out again from each card's name, so it is right no matter which card
            // was highlighted before.
            bool selected = get_selected_productId(gobj) == GameDataManager.m_game_data.current_product_id;
            JUtilities.setActive_GameObject_son(gobj, "Frame_Focus", selected);
        }
    }

    /// <summary>
    /// Parses the id from a card name: "Slot_Product_17" gives 17. A null object, a name from
    /// another object or a suffix that can't be parsed gives -1 (the fallback passed to
    /// convert_to_int), and callers treat any id of 0 or less as no product.
    /// </summary>
    int get_selected_productId(GameObject selected_slot_gobj)
    {
        if (selected_slot_gobj == null || selected_slot_gobj.name == null)
        {
            Debug.LogError("selected product slot gobj is null or name is null");
            return -1;
        }

        if (!selected_slot_gobj.name.StartsWith("Slot_Product_"))
        {
            Debug.LogError("selected product slot gobj does not start with Slot_Product_  name=" + selected_slot_gobj.name);
            return -1;
        }

        string product_id_str = selected_slot_gobj.name.Substring("Slot_Product_".Length);
        int productId = JUtilities.convert_to_int(product_id_str, -1);

        if (productId == -1)
        {
            Debug.LogError($"Failed extracting product id from product slot gobj name. name=" + selected_slot_gobj.name + " product_id_str=" + product_id_str);
        }

        return productId;
    }

    // The popup product management (delete/reset) window
    int m_popup_delete_productId = -1;
}
