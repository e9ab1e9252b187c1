/*
 * Collects a 25-character product key from five five-character input fields, checks it locally,
 * confirms it with a web service and, on a verified reply, records the purchase in saved game
 * data. Typing enters through onProductKey_text_changed, which trims a trailing non-alphanumeric
 * character, refreshes the counter and hands a full field to finished_part. That method moves
 * focus to the next unfinished field or, once all five are full, starts verification. The request
 * runs as a coroutine whose reply reaches one of two handlers, and both paths end in
 * product_key_success or product_key_failed. Awake publishes the component through the static
 * Instance.
 */
using Assets.Code;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JProductLicense : MonoBehaviour
{
    /// <summary>
    /// Shape of the JSON reply read by both handlers; Newtonsoft fills the fields by matching
    /// names, so renaming a field stops it being read from the service reply.
    /// </summary>
    [Serializable]
    public class WebserviceUnlockProductKeyRes
    {
        public string error;
        public string icon;
        public DateTime expiration_date;
        public bool is_productKey_valid;
        /// <summary>
        /// Compared in validate_product_key_with_its_ulong_encrypted against the checksum of
        /// productKey; a mismatch rejects the reply even when error is empty.
        /// </summary>
        public ulong ack_check;
        public string productKey;
        /// <summary>
        /// Copied into saved game data on success, next to the key and its expiration date.
        /// </summary>
        public int ProductKey_CheckCycle_inDays;
        public bool internal_error_try_later;
    }


    /// <summary>
    /// One field per group of five characters; every loop here indexes 0 to 4, so the array must
    /// hold at least five fields in display order.
    /// </summary>
    [SerializeField] private TMP_InputField[] m_ProductKey_textInput;
    [SerializeField] private GameObject m_progress_button;
    [SerializeField] private GameObject m_button_buy;
    [SerializeField] private GameObject m_button_play_free;
    [SerializeField] private GameObject m_button_exit;
    [SerializeField] private TMP_Text m_status_text;
    /// <summary>
    /// Passed to the local numeric key check in ProductKey_reached_25_keys.
    /// </summary>
    const int m_productKey_body_size = 15;
    public static JProductLicense Instance;

    public void Awake()
    {
        JProductLicense.Instance = this;
    }


    /// <summary>
    /// Brings back the buy, exit and play-free buttons each time the panel opens, because
    /// product_key_success hides them while its sounds play.
    /// </summary>
    void OnEnable()
    {
        show_buttons(true);
        LeftPanel.show_press_C_and_E_text(false);
    }

    /// <summary>
    /// Starts with empty fields and the caret in the first one, so typing begins at group one.
    /// </summary>
    public void Start()
    {
        m_status_text.text = string.Empty;
        foreach (var item in m_ProductKey_textInput)
            item.text = "";

        m_ProductKey_textInput[0].Select();
        m_ProductKey_textInput[0].MoveToEndOfLine(false, false);
    }


    public void open_website_page_contact_us()
    {
        Application.OpenURL("https://www.vendor.example/pages/contact");

    }

    public void close_window()
    {
        gameObject.SetActive(false);
    }

    public void buy_product_key()
    {
        // The one-panel switch records no history, so the screen under the popup is pushed for Back.
        foreach (Transform panel in PanelsManager.Instance.transform)
            if (panel.gameObject.activeInHierarchy) PanelsManager.m_GoBack_history.Push(panel.gameObject);
        LevelManager.switch_to_Panels(PanelEnum.BuyFullVersionPC.ToString());
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Searches from the last field back to the first and returns the highest index whose text
    /// equals the given text, or -1; when two groups hold identical text the later field is
    /// returned.
    /// </summary>
    public int get_product_key_part(string text)
    {

        for (int i = 4; i >= 0; i--)
        {
            if (m_ProductKey_textInput[i].text == text)
                return i;
        }
        return -1;
    }


    /// <summary>
    /// Returns the index of the first field that does not hold exactly five characters, or -1 when
    /// all five are full; finished_part treats -1 as a complete key.
    /// </summary>
    public int get_first_not_completed_product_key_part()
    {
        for (int i = 0; i < 5; i++)
        {
            if (m_ProductKey_textInput[i].text.Length != 5)
            {
                return i;
            }
        }
        return -1;
    }

    int get_product_key_num_of_chars_so_far()
    {
        int so_far = 0;

        for (int i = 0; i < 5; i++)
            so_far += m_ProductKey_textInput[i].text.Length;

        return so_far;
    }

    /// <summary>
    /// Shows the characters typed so far over 25 on the progress button's child text, e.g. 12/25
    /// after two full groups and two more characters, and clears the status so an old error
    /// disappears once editing resumes.
    /// </summary>
    void update_progress_text()
    {

        int so_far = get_product_key_num_of_chars_so_far();

        // find the child
        TMP_Text textMeshProComponent = m_progress_button.GetComponentInChildren<TMP_Text>();
        if (textMeshProComponent)
            textMeshProComponent.text = $"{so_far}/{25}";

        m_status_text.text = "";
    }

    public void productKey_entered(string part_text)
    {
        // nothing
    }

    /// <summary>
    /// Receives the text of a field that has reached five characters; the field is found by
    /// matching its text, not by an index.
    /// </summary>
    public void finished_part(string part_text)
    {
        if (string.IsNullOrEmpty(part_text))
            return;

        if (part_text.Length != 5)
            return;


        int part_num = get_product_key_part(part_text);
        if (part_num < 0)
        {
            JLogger.Instance.JDebug_Error("productKey_entered() failed to find part_num", null, JLogger.WarningLevel.L3_Important);
            return;
        }


        // Holds the index of the first incomplete field, or -1 when all five are complete.
        int last_part_not_complete = get_first_not_completed_product_key_part();


        // the part_text is complete
        if (last_part_not_complete >= 0)
        {

            // if not last part go to next one
            if (part_num < 4)  // 4 is last index
            {
                // Example: finishing field 1 while field 2 is empty moves focus to field 2;
                // finishing field 4 while field 2 is short skips this branch and focus goes to
                // field 2 below.
                part_num += 1;
                // if part i finished, select i+1 that is not finished
                if (m_ProductKey_textInput[part_num].text.Length < 5)
                {
                    m_ProductKey_textInput[part_num].Select();
                    m_ProductKey_textInput[part_num].MoveToEndOfLine(false, false);
                    return;
                }
            }

            // last part not finished
            m_ProductKey_textInput[last_part_not_complete].Select();
            m_ProductKey_textInput[last_part_not_complete].MoveToEndOfLine(false, false);
            return;
        }

        // key is complete
        ProductKey_reached_25_keys();
    }

    /// <summary>
    /// The local check on the numeric form runs first, so a malformed key fails with the default
    /// message without any network call; otherwise a pulsing status is shown and the request
    /// coroutine starts.
    /// </summary>
    private void ProductKey_reached_25_keys()
    {
        // the last part has been finished
        // now verify it
        string ProductKey;
        if (!JUtilities.check_ProductKey_numbers(convert_productKeyStr_to_numbers(out ProductKey), m_productKey_body_size))
        {
            product_key_failed(null);
            return;
        }

        m_status_text.text = "Checking ...";
        Color before = new(1, 0, 0);
        Color after = new(0.2f, 0, 0);
        JAnimateColorJob.do_job(m_status_text.gameObject, before, after, 5f);


        // popup loading ...
        StartCoroutine(call_webservice_check_productKey(ProductKey, GameDataManager.m_game_data.PlayerId));
    }

    /// <summary>
    /// Sends the key, the player id, a checksum and the client user, machine and domain as named
    /// parameters; the reply goes to the result handler, or to the failure handler when the call
    /// fails.
    /// </summary>
    public IEnumerator call_webservice_check_productKey(string productKey, long playerId)
    {
        DateTime greg = DateTime.UtcNow;
        // Checksum over the player id and the key joined by an underscore, e.g. 42_ followed by
        // the 25 characters; it is sent as Code next to the key itself.
        ulong code = JUtilities.create_string_md5_checksum($"{GameDataManager.m_game_data.PlayerId}_{productKey}");

        long codet = (greg - new DateTime(2023, 1, 1)).Milliseconds;

        // mark time of request (before actually sending request, just in case that we have internet connectivity issues)
        GameDataManager.m_game_data.last_time_checked_is_productKey_valid = greg;

        string ClientUsername = System.Environment.UserName;
        string ClientMachine = System.Environment.MachineName;
        string ClientDomain = LevelManager.get_envDomain_and_version();

        yield return JUtilities.get_request(LevelManager.m_webserver_url + "/PianoPatrol/UnlockProductKey",
                                            (string webservice_reply) => webservice_check_productKey_result(webservice_reply),
                                            (webservice_reply) => webservice_check_productKey_call_failed(webservice_reply),
                                            "ProductKey", productKey,
                                            "PlayerId", playerId,
                                            "MasterCode", "MASTER_CODE_PLACEHOLDER",
                                            "Code", code,
                                            "Codet", codet,
                                            "VerifyProductKeyStillValidMode", false,
                                            "ClientUsername", ClientUsername,
                                            "ClientMachine", ClientMachine,
                                            "ClientDomain", ClientDomain);
    }


    /// <summary>
    /// A failed call may still return JSON with an error text; when no object or no error comes
    /// back, product_key_failed falls back to its default message.
    /// </summary>
    void webservice_check_productKey_call_failed(string webservice_reply)
    {
        WebserviceUnlockProductKeyRes data = JsonConvert.DeserializeObject<WebserviceUnlockProductKeyRes>(webservice_reply);
        string error = null;
        if (data != null)
            error = data.error;

        product_key_failed(error);
    }


    /// <summary>
    /// Checks in order: a missing object or key is a communication error, a server error text is
    /// shown as it is, a key whose checksum differs from ack_check is rejected, and only then is
    /// the purchase recorded.
    /// </summary>
    void webservice_check_productKey_result(string webservice_reply)
    {
        WebserviceUnlockProductKeyRes res = JsonConvert.DeserializeObject<WebserviceUnlockProductKeyRes>(webservice_reply);

        if (res == null || string.IsNullOrEmpty(res.productKey))
        {
            product_key_failed("Communication error, please try again");
            return;
        }

        if (!string.IsNullOrEmpty(res.error))
        {
            product_key_failed(res.error);
            return;
        }

        if (!validate_product_key_with_its_ulong_encrypted(res.productKey, res.ack_check))
        {
            product_key_failed("Internal error 203, please try again");
            return;
        }

        product_key_success(res.productKey, res.ack_check, res.expiration_date, res.ProductKey_CheckCycle_inDays);
    }

    // also used by tutorial export
    public static bool validate_product_key_with_its_ulong_encrypted(string productKey, ulong productKey_encrypted)
    {
        ulong code = JUtilities.create_string_md5_checksum(productKey);
        if (code != productKey_encrypted)
        {
            JLogger.Instance.JDebug_Error("ProductKey encryption check failed", "ProductKey", JLogger.WarningLevel.L3_Important);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Joins the five fields in order into the 25-character key returned through the out parameter,
    /// and returns the numeric form JUtilities makes of it.
    /// </summary>
    int[] convert_productKeyStr_to_numbers(out string ProductKey)
    {
        ProductKey = "";
        for (int i = 0; i < 5; i++)
        {
            ProductKey += m_ProductKey_textInput[i].text;
        }

        return JUtilities.convert_productKeyStr_to_numbers(ProductKey);
    }



    /// <summary>
    /// Marks the game purchased, stores the key and the server data, saves, and hides the buttons
    /// while the success sounds play; the sound callback then closes the panel and opens the
    /// purchase-completed screen.
    /// </summary>
    void product_key_success(string ProductKey, ulong ack_check, DateTime expiration_date, int ProductKey_CheckCycle_inDays)
    {

        // remember everything was OK
        LevelManager.mark_game_has_been_purchased_internal(LevelManager.ProductPurchaseType.ProductKey.ToString());

        // store the product key
        GameDataManager.m_game_data.ProductKey = ProductKey;
        GameDataManager.m_game_data.ProductKey_Encrypted = ack_check;
        GameDataManager.m_game_data.ProductKey_expiration_time = expiration_date;
        GameDataManager.m_game_data.last_time_made_sure_productKey_is_valid = DateTime.UtcNow;
        GameDataManager.m_game_data.ProductKey_CheckCycle_inDays = ProductKey_CheckCycle_inDays; 
        // Sets the product-wide unlock memory to the second-to-last index, e.g. 30 levels give 28,
        // which the settings screen shows as unlockable up to level 30, the last one.
        GameDataManager.m_product_game_data.highest_levelIndex_finished_memory = GameDataManager.m_all_levels.Count - 2; 

        show_buttons(false);
        JAnimateColorJob.stop_job(m_status_text.gameObject);
        m_status_text.text = "Success  😀";
        // Saved before the sounds start, so the purchase is written before the panel closes.
        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
        JLogger.Instance.JDebug_Log("ProducktKey Unlock Success. ProductKey=" + ProductKey, "Productkey", JLogger.WarningLevel.L7_Comment);

        J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string>() 
        { 
            "Simple Click Sound 5", "success 1", "unlocked 2" 
        
        }, false, callback: callback_after_product_key_success);

    }

    void show_buttons(bool show)
    {
        m_button_buy.SetActive(show);
        m_button_exit.SetActive(show);
        m_button_play_free.SetActive(show);
    }

    void callback_after_product_key_success()
    {
        show_buttons(true);
        close_window();
        LevelManager.switch_to_Panels(PanelEnum.PurchaseCompleted.ToString());
    }

    /// <summary>
    /// Every failure path ends here: it stops the pulsing started by Checking, shows the error or a
    /// default message and plays a failure sound.
    /// </summary>
    void product_key_failed(string error)
    {
        JAnimateColorJob.stop_job(m_status_text.gameObject);
        if (string.IsNullOrEmpty(error))
            error = "Invalid Product Key  ☹";

        JLogger.Instance.JDebug_Log("Webservice UnlockProductKey failed. error="+ error, "Productkey", JLogger.WarningLevel.L7_Comment);

        m_status_text.text = error;

        J_sound_manager.play_sound("Debuff_Power Down 40");
    }

    /// <summary>
    /// Bound to each field's change event with that field's index. The length is read before
    /// trimming, so when a fifth character is not alphanumeric it is removed and finished_part
    /// receives four characters and returns without moving focus.
    /// </summary>
    public void onProductKey_text_changed(int part_number)
    {
        TMP_InputField inputField = m_ProductKey_textInput[part_number];
        string text = inputField.text;

        if (string.IsNullOrEmpty(text))
            return;
        int total_lenth = text.Length;
        int valid_text_length = total_lenth - 1;

        // remove the last char if it is not alphanumeric
        if (!char.IsLetterOrDigit(text[valid_text_length]))
        {
            inputField.text = text.Substring(0, valid_text_length);
            text = inputField.text;
        }


        
        update_progress_text();

        // check if part finished and needs to jump to next part
        if (total_lenth == 5)
            finished_part(text);


    }

    /// <summary>
    /// Reads the system clipboard through a TextEditor, and requires at least 25 characters of raw
    /// text before any filtering.
    /// </summary>
    public void paste_from_clipboard()
    {
        TextEditor textEditor = new TextEditor();
        textEditor.Paste();
        string clipboardText = textEditor.text;

        if (clipboardText == null || clipboardText.Length < 25)
        {
            MessageBox.Show("Text is too short", "The product key contains 25 alphanumeric characters", null);
            return;
        }

        // When the text contains this label, only the text after its 12 characters is scanned, so
        // anything before the label is ignored.
        int indexOfPK = clipboardText.IndexOf("Product Key:");
        if (indexOfPK >= 0)
            clipboardText = clipboardText.Substring(indexOfPK + 12);

        // Keeps letters and digits only, up to 25 of them, so separators drop out:
        // ABCDE-FGHIJ-KLMNO-PQRST-UVWXY yields its 25 letters in order.
        StringBuilder sb = new StringBuilder(25);
        int charCount = 0;
        foreach (char c in clipboardText)
        {
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
                charCount++;
                if (charCount == 25)
                    break;
            }
        }

        // Raw text can pass the first length check yet hold fewer than 25 letters and digits, for
        // example when it is mostly dashes and spaces, so the filtered count is checked again.
        if (sb.Length != 25)
        {
            MessageBox.Show("Text is too short", $"The product key contains 25 alphanumeric characters. We have found only {sb.Length} in the following text: {sb}", null);
            return;
        }

        // Clear text boxes
        foreach (var item in m_ProductKey_textInput)
            item.text = "";

        // Splits the 25 characters into five groups of five, filling field i with characters 5i to
        // 5i+4.
        charCount = 0;
        for (int i = 0; i < 5; i++)
        {
            StringBuilder part_sb = new StringBuilder(5);
            for (int j = 0; j < 5; j++)
            {
                part_sb.Append(sb[charCount]);
                charCount++;
            }
            m_ProductKey_textInput[i].text = part_sb.ToString();
        }




    }








}
