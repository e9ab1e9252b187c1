/*
 * Lists downloadable programs from the web server and lets the user choose some to sync. Start and
 * the refresh button send a request; on success, the returned descriptions become the unfiltered
 * list, and rows are built from a pool for programs the user does not already have. m_program_rows
 * and m_visible_products are parallel lists, so row i always shows product i; removal, download
 * and rebuild all rely on this. A refresh snapshots the previous list so the next successful
 * response can be compared and added or removed programs reported. The search box rebuilds rows
 * from a filtered copy of the unfiltered list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Downloads : MonoBehaviour
{

    [SerializeField]
    private GameObject m_programs_content;

    [SerializeField]
    private GameObject m_program_row_prefab;

    [SerializeField]
    private GameObject m_program_download_row;

    [SerializeField]
    private TMP_InputField m_search_filter_Input;

    List<GameObject> m_program_rows = new List<GameObject>();

    private List<ProductDescription> m_returned_products = new List<ProductDescription>(); //All products, no filter

    //Filtred products, this list might contain all the products if the filters approve it
    //or this list might be a subset of m_returned_products
    private List<ProductDescription> m_visible_products = new List<ProductDescription>();

    /// <summary>
    /// Snapshot taken by refresh_was_clicked. report_refresh_changes compares it against the new
    /// response.
    /// </summary>
    private List<ProductDescription> m_prev_returned_products = new List<ProductDescription>();
    /// <summary>
    /// Set only by refresh; the plain download clears it, so the first load reports no changes.
    /// </summary>
    private bool m_report_changed_after_refresh;

    // Start is called before the first frame update
    void Start()
    {
        download_products_description();
    }

    private void OnEnable()
    {
        m_search_filter_Input.text = "";

        // The user may have downloaded programs since the panel was last shown, so those are
        // dropped from every list and their rows hidden.
        HashSet<int> programs_user_has = programs_user_already_has();
        remove_products_we_downloaded_before(programs_user_has);
    }

    private void remove_products_we_downloaded_before(HashSet<int> programs_user_has)
    {
        if (m_returned_products != null)
        {
            m_returned_products.RemoveAll(desc => programs_user_has.Contains(desc.ProductId));
        }

        if (m_prev_returned_products != null)
        {
            m_prev_returned_products.RemoveAll(desc => programs_user_has.Contains(desc.ProductId));
        }

        // Collects positions in the visible list, which line up with row positions.
        HashSet<int> indexes = new HashSet<int>();
        for(int i=0; i<m_visible_products.Count; i++)
        {
           if( programs_user_has.Contains(m_visible_products[i].ProductId))
            {
                indexes.Add(i);
            }
        }

        if (indexes.Count == 0)
        {
            return;
        }

        // Walks backwards so RemoveAt does not shift indexes still to be removed. With indexes {1,
        // 3}, row 3 is removed before row 1.
        for (int i = m_program_rows.Count-1; i>=0; i--)
        {
            if (indexes.Contains(i))
            {
                JUtilities.JGobjPool.return_gobj_to_pool(m_program_rows[i], "program_rows_queue");

                m_program_rows.RemoveAt(i);
                m_visible_products.RemoveAt(i);
            }
        }
    }

    public void refresh_was_clicked()
    {
        m_report_changed_after_refresh = true;

        // Copies the current list rather than keeping a reference, because the success handler
        // replaces m_returned_products with a new list.
        m_prev_returned_products.Clear();
        m_prev_returned_products.AddRange(m_returned_products);

        download_products_description(false, -1, null);
    }

    public void download_products_description()
    {
        m_report_changed_after_refresh = false;
        download_products_description(false, -1, null);
    }

    private void download_products_description(bool get_only_free_products, int level_filter, string text_filter)
    {
        // Without a connection the user is told and no request is made, so the existing rows stay.
        if (JUtilities.check_internet_access() == false)
        {
            Assets.Code.JLogger.Instance.JDebug_Log("download_products_description", Assets.Code.JLogger.WarningLevel.L4_Warning, "No internet connection");
            MessageBox.Show("No Internet access", "Please connect to the internet. Connect to the internet and try again");
            return;
        }

        // The request runs as a coroutine; the result arrives later in the success or failure
        // callback.
        string url = Assets.Code.LevelManager.m_webserver_url + "/" + get_Products_description_url(get_only_free_products, level_filter, text_filter);
        StartCoroutine(JUtilities.get_request(url, download_products_description_success, download_products_description_failed));
    }

    private string get_Products_description_url(bool get_only_free_products = false, int level_filter = -1, string text_filter = null)
    {
        string uaUserId = AnalyticsService.Instance.GetAnalyticsUserID();

        // Code is a checksum of the player id and analytics user id joined by an underscore.
        ulong id = JUtilities.create_string_md5_checksum($"{GameDataManager.m_game_data.PlayerId}_{uaUserId}");

        DateTime d1 = new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long ticks = (long)(DateTime.UtcNow - d1).Milliseconds;

        string envDomain = Assets.Code.LevelManager.get_envDomain_and_version();

        // Builds a comma-separated list of the ids the user already owns, e.g. "3,7,12". The
        // trailing comma is trimmed by shortening the builder.
        StringBuilder productIds_not_to_send_str = new StringBuilder();
        foreach (ProductDescription desc in GameDataManager.m_game_data.product_descriptions)
        {
            productIds_not_to_send_str.Append($"{desc.ProductId},");
        }
        //Remove last ","
        if (productIds_not_to_send_str.Length > 0)
        {
            productIds_not_to_send_str.Length = (productIds_not_to_send_str.Length - 1);
        }

        // A null text filter is sent as an empty value.
        if(text_filter == null)
        {
            text_filter = "";
        }
        int defaultProductGroup = GameDataManager.DEFAULT_PRODUCT_GROUP;

        return $"JaldeRix/GetProductsDescription?ProductKey={GameDataManager.m_game_data.ProductKey}&level_filter={level_filter}&text_filter={text_filter}&defaultProductGroup={defaultProductGroup}&get_only_free_products={get_only_free_products}&productIds_not_to_send_str={productIds_not_to_send_str}&PlayerId={GameDataManager.m_game_data.PlayerId}&UAUserId={uaUserId}&MasterCode=MASTER_CODE_PLACEHOLDER&Code={id}&Codet={ticks}&EnvUsername={Environment.UserName}&EnvMachine={Environment.MachineName}&EnvDomain={envDomain}";
    }

    /// <summary>
    /// Failures are only logged; the current rows stay as they were.
    /// </summary>
    private void download_products_description_failed(string text)
    {
        Assets.Code.JLogger.Instance.JDebug_Error("download_products_description_failed(). Failed download products error=" + text, null, Assets.Code.JLogger.WarningLevel.L3_Important);
    }

    public void download_products_description_success(string text)
    {
        Assets.Code.GetProductsDescription_Result result = JsonConvert.DeserializeObject<Assets.Code.GetProductsDescription_Result>(text);
        if (result == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("Failed to deserialize GetProductsDescription_Result", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }

        // An existing player id (above 0) must match the one the server returns; on a mismatch the
        // response is discarded and the lists stay as they were.
        if(GameDataManager.m_game_data.PlayerId > 0 && GameDataManager.m_game_data.PlayerId != result.PlayerId)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("Internal error", Assets.Code.JLogger.WarningLevel.L2_Severe,
                $"PlayerId was changed ! before we had {GameDataManager.m_game_data.PlayerId} now we switch to {result.PlayerId}. The server should have returned the same PlayerId in GetProduct call !!!");
            return;
        }

        List<ProductDescription> products_description = result.products_desc;

        // Each product's default flag is set from the server's set of default ids.
        set_isDefaultProduct_field(products_description, result.default_products_hs);

        Assets.Code.JLogger.Instance.JDebug_Log("download_products_description_success", Assets.Code.JLogger.WarningLevel.L7_Comment, $"Downloaded {products_description.Count} products", true);
        
        // Stores the full response, owned programs included; build_download_library skips owned
        // programs when creating rows.
        m_returned_products = products_description;
        build_download_library(products_description);

        if (m_report_changed_after_refresh)
        {
            report_refresh_changes();
        }
    }

    private static void set_isDefaultProduct_field(List<ProductDescription> products_description, HashSet<int> default_products)
    {
        // With no default set from the server, every product is marked as not default.
        if (default_products == null)
        {
            foreach (ProductDescription desc in products_description)
            {
                desc.is_default_product = false;
            }
            return;
        }

        foreach (ProductDescription desc in products_description)
        {
            if (default_products.Contains(desc.ProductId))
            {
                desc.is_default_product = true;
            }
            else
            {
                desc.is_default_product = false;
            }
        }
    }

    /// <summary>
    /// Compares the two lists by ProductId only. Added means present now and absent before; removed
    /// is the reverse. Lookups use List.Contains, so cost grows with the product of the two sizes.
    /// </summary>
    private void report_refresh_changes()
    {
        List<ProductDescription> added_products = new List<ProductDescription>();
        List<ProductDescription> removed_products = new List<ProductDescription>();

        List<int> prev_product_ids = new List<int>(m_prev_returned_products.Count);
        foreach (ProductDescription desc in m_prev_returned_products)
        {
            prev_product_ids.Add(desc.ProductId);
        }

        List<int> new_product_ids = new List<int>(m_returned_products.Count);
        foreach (ProductDescription desc in m_returned_products)
        {
            new_product_ids.Add(desc.ProductId);
        }

        foreach (ProductDescription desc in m_returned_products)
        {
            if (prev_product_ids.Contains(desc.ProductId) == false)
            {
                added_products.Add(desc);
            }
        }

        foreach (ProductDescription desc in m_prev_returned_products)
        {
            if (new_product_ids.Contains(desc.ProductId) == false)
            {
                removed_products.Add(desc);
            }
        }

        if (added_products.Count > 0 || removed_products.Count > 0)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Changes after refresh:");
            sb.AppendLine($"Number of programs before: {m_prev_returned_products.Count}  after: {m_returned_products.Count}");
            sb.AppendLine();

            if(added_products.Count > 0)
            {
                sb.AppendLine($"Added products:");
                foreach(ProductDescription desc in added_products)
                {
                    sb.AppendLine(desc.Title);
                }
            }
            sb.AppendLine();

            if (removed_products.Count > 0)
            {
                sb.AppendLine($"Removed products:");
                foreach (ProductDescription desc in removed_products)
                {
                    sb.AppendLine(desc.Title);
                }
            }

            MessageBox.Show("Changes after refresh", sb.ToString());
        }
        else
        {
            // Shown when both difference lists are empty, including when both lists are empty.
            MessageBox.Show("No changes after refresh", $"No changes were detected after the refresh\r\nThis means that between now and the last time the application started or the previous refresh, there were no new programs that were released");
        }
    }

    private void build_download_library(List<ProductDescription> library_products_description)
    {
        if (library_products_description == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("Internal error", Assets.Code.JLogger.WarningLevel.L2_Severe, "library_products_description is null");
            return;
        }

        // All existing rows go back to the pool and the visible list is cleared, so both parallel
        // lists are rebuilt from scratch.
        JUtilities.JGobjPool.return_gobj_to_pool(m_program_rows, "program_rows_queue");
        m_visible_products.Clear();

        HashSet <int> programs_user_has = programs_user_already_has();


        foreach (ProductDescription desc in library_products_description)
        {
            //Check if we want to permit/forbid the same program to be downloaded again
            if (programs_user_has.Contains(desc.ProductId))
            {
                // Owned programs get no row, so they never appear in the visible list either.
                continue;
            }

            GameObject row_gobj = JUtilities.JGobjPool.get_gobj_from_pool(m_program_row_prefab, "program_rows_queue");
            row_gobj.transform.SetParent(m_programs_content.transform, false);

            set_program_row_details(row_gobj, desc);

            m_program_rows.Add(row_gobj);
            m_visible_products.Add(desc);
        }

        // Keeps the download row below the newly added program rows.
        m_program_download_row.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Returns the ids of programs already stored in the game data; duplicates collapse into the
    /// set.
    /// </summary>
    public static HashSet<int> programs_user_already_has()
    {
        HashSet<int> programs_user_has = new HashSet<int>();
        foreach (ProductDescription desc in GameDataManager.m_game_data.product_descriptions)
        {
            programs_user_has.Add(desc.ProductId);
        }

        return programs_user_has;
    }

    public void Search_filter_was_changed(string search_filter)
    {
        // With nothing downloaded there is nothing to filter.
        if (m_returned_products == null || m_returned_products.Count == 0)
        {
            return;
        }

        // The event argument is replaced by the input field's current text. An empty filter
        // rebuilds the unfiltered list.
        search_filter = m_search_filter_Input.text;
        if (String.IsNullOrEmpty(search_filter))
        {
            build_download_library(m_returned_products);
            return;
        }

        // Both the filter and the fields are lowercased, so matching ignores case.
        search_filter = search_filter.ToLower();
        List<ProductDescription> desc_passed_filter = new List<ProductDescription>();

        foreach (ProductDescription desc in m_returned_products)
        {
            add_to_list_if_passed_filter(search_filter, desc_passed_filter, desc);
        }

        build_download_library(desc_passed_filter);
    }

    /// <summary>
    /// A product is kept if its Title or Description contains the filter. The return after a title
    /// match adds each product at most once, and null fields are treated as no match.
    /// </summary>
    private static void add_to_list_if_passed_filter(string search_filter, List<ProductDescription> desc_passed_filter, ProductDescription desc)
    {
        if (desc.Title != null)
        {
            if (desc.Title.ToLower().Contains(search_filter))
            {
                desc_passed_filter.Add(desc);
                return;
            }
        }

        if (desc.Description == null)
        {
            return;
        }

        if (desc.Description.ToLower().Contains(search_filter))
        {
            desc_passed_filter.Add(desc);
            return;
        }
    }

    private void set_program_row_details(GameObject row_gobj, ProductDescription desc)
    {
        JUtilities.set_GameObject_son_text(row_gobj, "Text_Program_Name", desc.Title);
        JUtilities.set_GameObject_son_text(row_gobj, "Text_program_description", desc.Description);

        //Set toggle unselected
        GameObject toggle_gobj = JUtilities.GameObject_get_son(row_gobj, "Toggle_Program");
        if (toggle_gobj != null)
        {
            Toggle toggle = toggle_gobj.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = false;
                toggle.interactable = true;
            }
        }
        // Removes click triggers from an earlier use of the row so lock listeners do not pile up.
        foreach (EventTrigger trigger in row_gobj.GetComponentsInChildren<EventTrigger>(true))
            Destroy(trigger);

        // Free programs, and all programs once the full game is bought, stay selectable.
        if (desc.IsFree == Assets.Code.ProductFreeMode.FreeForEveryone)
        {
            return;
        }

        if (Assets.Code.LevelManager.is_fullgame_purchased() == true)
        {
            return;
        }

        //Else - lock the row since it needs a product key
        Toggle row_toggle = toggle_gobj.GetComponent<Toggle>();
        // Locked rows cannot be toggled; a click on the row or its toggle shows the product key
        // message instead.
        row_toggle.interactable = false;

        JUtilities.AddEventTriggerListener(row_gobj, EventTriggerType.PointerClick, a_product_that_needs_a_product_key_was_pressed);
        JUtilities.AddEventTriggerListener(toggle_gobj, EventTriggerType.PointerClick, a_product_that_needs_a_product_key_was_pressed);
    }

    private void a_product_that_needs_a_product_key_was_pressed(BaseEventData data)
    {
        MessageBox.Show("Product key needed", "This program needs a product key. Please purchase the full game to unlock all the features");
    }


    public void download_button_was_clicked()
    {
        J_sound_manager.do_mouse_click();

        List<int> selected_programs = new List<int>();

        // Uses the same index into the row and product lists; rows whose toggle is missing are
        // skipped.
        for (int i = 0; i < m_program_rows.Count; i++)
        {
            GameObject row_gobj = m_program_rows[i];
            if (row_gobj == null)
            {
                continue;
            }

            ProductDescription desc = m_visible_products[i];

            GameObject toggle_gobj = JUtilities.GameObject_get_son(row_gobj, "Toggle_Program");
            if (toggle_gobj == null)
            {
                continue;
            }

            Toggle toggle = toggle_gobj.GetComponent<Toggle>();
            if (toggle != null)
            {

                if (toggle.isOn)
                {
                    selected_programs.Add(desc.ProductId);
                }
            }
        }

        if (selected_programs.Count == 0)
        {
            MessageBox.Show("No program selected", "Please select at least one program to download");
            return;
        }

        // Only the ids of toggled rows are handed to the level manager to sync.
        Assets.Code.LevelManager.Instance.sync_products(selected_programs);
    }

    public void open_website_page_add_more_content()
    {
        Application.OpenURL("https://www.music-lessons.example/pages/content-creation");
    }
}
