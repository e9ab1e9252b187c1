/*
 * Runs a game's session start-up, keeps its course programs ("products") in step with a web API,
 * tracks whether the full game is licensed, and switches between the top-level screens. Awake
 * picks the server address and loads saved settings. Start then logs the session, wires scene
 * components, checks the product key, drops product descriptions whose files are gone, saves, and
 * asks the server for a product sync. Web replies arrive in callbacks that rewrite
 * GameDataManager.m_game_data, save it, rebuild the course slots and map, and finally fetch
 * announcements, which appear on the next switch to the level map. License state lives in
 * PlayerPrefs under the "PType" and "GoldCoins" keys and is read back by is_fullgame_purchased.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Unity.Services.Analytics;

namespace Assets.Code
{
    public class LevelManager : MonoBehaviour
    {
        /// <summary>
        /// Records which top-level screen the switch_to_* methods last made visible.
        /// start_level_internal2 reads it to decide whether it must switch to the main game before
        /// building a level.
        /// </summary>
        public static GuiType m_GUI_currently_visible = GuiType.Panels;
        static create_buildings m_create_building_class = null;
        static CreateCity m_createCity_class = null;
        static car m_car_class = null;
        /// <summary>
        /// Filled by set_refrences_to_classes. The sync reply handlers use it to build course
        /// slots, so init_level_manager has to run before any sync reply can arrive, as Start
        /// arranges.
        /// </summary>
        public static Courses m_courses_class = null;

        /// <summary>
        /// Set in Awake. Static helpers such as switch_to_Panels(string) and
        /// switch_to_BuyFullVersionPanel go through it, so they work only after this component has
        /// woken.
        /// </summary>
        public static LevelManager Instance;

        [SerializeField] GameObject m_ProductKey_popup = null;
        [SerializeField] GameObject m_Video_gobj;
        [SerializeField] GameObject m_MainGame_gobj;
        [SerializeField] GameObject m_LevelMap_gobj;
        [SerializeField] GameObject m_panelsTop;
        [SerializeField] GameObject m_EpicVictoryTop;
        [SerializeField] GameObject m_EpicVictory_controller;
        [SerializeField] GameObject m_score_radials;
        [SerializeField] GameObject m_always_on_canvas;
        [SerializeField] GameObject m_create_buildings_gobj;
        [SerializeField] GameObject m_createCity_gobj;
        [SerializeField] GameObject m_car_gobj;
        [SerializeField] GameObject m_courses_panel;

        /// <summary>
        /// Chosen in Awake from m_servers using m_webAPI_env. Every web request path in this class
        /// is appended to it.
        /// </summary>
        public static string m_webserver_url = null;
        public static JServersEnvironment m_webAPI_env = JServersEnvironment.Production;

        /// <summary>
        /// Raised by start_level and cleared when its coroutine has finished building the level. It
        /// also starts out true before any level is started.
        /// </summary>
        public static bool m_level_is_being_initialized = true;
        /// <summary>
        /// Keyed by the integer values of JServersEnvironment. Awake looks it up with the indexer,
        /// so each enum member needs a matching entry or Awake throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> m_servers = new Dictionary<int, string>
        {
            { 0, "https://localhost:44309" },
            { 1, "https://api.service-host.example" }
        };
        /// <summary>
        /// Marker written under the PlayerPrefs key "GoldCoins" when a purchase is recorded.
        /// is_fullgame_purchased requires the stored value to equal it exactly before it looks at
        /// anything else.
        /// </summary>
        private static string m_purchase_password = "InvalidValue,0;, ";
        private static bool m_purchase_cancelation_reported = false;
        /// <summary>
        /// Product id that update_products_with_server_data inserts at the front of
        /// product_descriptions and switches to when that product is downloaded for the first time.
        /// </summary>
        private const int VelnefenProductId7 = 7;
        private const int ProductIdToBecomeSelectedProgram = 7;
        public const bool SUPPRT_GOOGLE_PURCHASE = false;
        private const bool ANDROID_DEVICES_ALSO_PURCHASE_AT_PIANOPATROL_WEBSITE = true;
        /// <summary>
        /// Index of the newest entry in the active sub-player's last_characters_used list, kept by
        /// the recently-used helpers. It stays -1 until the first of them runs.
        /// </summary>
        public static int m_pointer_to_last_used_character_list = -1;

        /// <summary>
        /// Names the top-level screens. Each switch_to_* method stores one of these in
        /// m_GUI_currently_visible while it toggles the matching GameObjects.
        /// </summary>
        public enum GuiType
        {
            Panels,
            LevelMap,
            MainGame,
            EpicVictory,
            VideoPlayer,
        }

        /// <summary>
        /// Shape of the announcements reply as deserialized with Newtonsoft.Json. Only the Title
        /// and Text of each entry are passed on to the message box.
        /// </summary>
        [Serializable]
        public class WebserviceGetAnnouncementsRes
        {
            public Announcement[] announcements;
        }
        public class Announcement
        {
            public long Id;
            public string Title;
            public string Text;
            public DateTime ExpireDate;
            public int num_of_times_to_show;
        }

        /// <summary>
        /// The integer values also serve as keys into m_servers.
        /// </summary>
        public enum JServersEnvironment
        {
            LocalDevelopment = 0,
            Production = 1
        }

        /// <summary>
        /// Runs before Start, so Instance and m_webserver_url are ready for everything Start
        /// triggers. The session counter is raised in memory right after the settings load, and
        /// that value later appears in the session log and in the announcements request.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            m_webserver_url = m_servers[(int)m_webAPI_env];

            GameDataManager.LoadGameDataJson_settings();
            GameDataManager.m_game_data.SessionsCounter++;
            GameDataManager.LoadGameDataJson_ProductSession();
        }

        // The alpha and color animation jobs are driven from here, once a frame, on every screen.
        private void Update()
        {
            JAnimateAlphaJob.update_objects_alpha_values(DateTime.UtcNow);
            JAnimateColorJob.update_objects_color_values(DateTime.UtcNow);
        }


        // Start is called before the first frame update
        public void Start()
        {
            // The steps run in a fixed order. Component references are set before any product sync
            // callback can use m_courses_class. The product key check and the file integrity pass
            // run before the master save, and the network sync comes last. An exception is only
            // logged, and it skips every remaining step, including sync_products.
            try
            {
                JUtilities.write_platform_name_to_console();

                string username = Environment.UserName;
                string machineName = Environment.MachineName;
                var domain = get_envDomain_and_version();
                string twoLetterLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;


                JLogger.Instance.JDebug_Log("Session Start", JLogger.WarningLevel.L7_Comment,
                    $"Env={m_webAPI_env} AnalyticsUserID={AnalyticsService.Instance.GetAnalyticsUserID()}, Analytics SessionId={AnalyticsService.Instance.SessionID}, EnvUsername={username}, EnvMachine={machineName}, EnvDomain={domain} Language2Letters={twoLetterLanguage} Host={m_webserver_url} ProductKey={GameDataManager.m_game_data.ProductKey} purchase={get_purchase_type()}", true);

                init_level_manager();

                // Chooses the product in use for this run before the key check and the integrity
                // pass work with the stored descriptions.
                GameDataManager.set_product_on_program_start();

                // Sets the pro UI and the key popup flag. It may start an asynchronous server
                // check whose reply arrives after the steps below have already run.
                check_if_ProductKey_is_still_valid();

                check_productDescription_vs_Product_files_integrity();

                // Saves the master data after the product selection and pruning above, before the
                // network sync can change it again.
                GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

                // Returns at once. The server reply is handled in sync_products_success, which in
                // turn triggers the announcements request.
                sync_products();
            }
            catch (Exception ex)
            {
                GameDataManager.write_error_to_log("LevelManager Start() ex=" + ex);
            }
        }

        /// <summary>
        /// If there are problems with Products files - then remove them.
        /// </summary>
        /// <returns>Number of problems</returns>
        int check_productDescription_vs_Product_files_integrity()
        {
            // Walks product_descriptions from the end, so RemoveAt never shifts entries that have
            // not been visited yet. A description whose product file cannot be loaded is dropped.
            // The others take the Version stored in their file, so the next sync reports the
            // versions actually on disk. Example: with three descriptions and the middle file
            // missing, two remain, the problem is logged, the master data is saved, and the method
            // returns 1.
            int num_of_problems = 0;
            for (int product_descriptions_index = GameDataManager.m_game_data.product_descriptions.Count - 1; product_descriptions_index >= 0; product_descriptions_index--)
            {
                ProductDescription product_description = GameDataManager.m_game_data.product_descriptions[product_descriptions_index];
                var product = GameDataManager.LoadGameDataJson_product(product_description.ProductId);
                if (product == null)
                {
                    //product file is missing
                    num_of_problems++;
                    GameDataManager.m_game_data.product_descriptions.RemoveAt(product_descriptions_index);
                    continue;
                }
                product_description.Version = product.Version;
            }
            if (num_of_problems > 0)
            {
                JLogger.Instance.JDebug_Error("Product files missing", JLogger.WarningLevel.L2_Severe, $"There are {num_of_problems} product files missing. They were removed from the product_descriptions in m_game_data");
                GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
            }
            return num_of_problems;
        }

        /// <summary>
        /// Opens the full-version page of the product website in the system browser.
        /// </summary>
        public static void buy_full_version_on_website()
        {
            Application.OpenURL("https://www.product-site.example/products/pro-version");
        }

        /// <summary>
        /// Starts the announcements request as a coroutine on this component, so the request stops
        /// if the component is disabled.
        /// </summary>
        private void get_announcements()
        {
            StartCoroutine(call_webservice_get_announcements());
        }
        private void check_if_ProductKey_is_still_valid()
        {
            // The pro UI is hidden first and shown again only by a branch that confirms a
            // purchase. A Google purchase is accepted without a server call. No purchase and no
            // key raises the popup flag. A key that passes the local checks is reverified in the
            // background. Every other case marks the game as not purchased and still asks the
            // server, whose positive reply restores the purchase through
            // product_key_verify_success.
            LeftPanel.show_pro_version(false);

            //might need to ask user for a productKey
            var purchase_type = get_purchase_type();
            if (purchase_type == ProductPurchaseType.Google)
            {
                LeftPanel.show_pro_version(true);
                return;
            }
            if (purchase_type == ProductPurchaseType.NoPurchse && string.IsNullOrEmpty(GameDataManager.m_game_data.ProductKey))
            {
                GameDataManager.m_show_ProducktKey_popup = true;
                return;
            }
            //the updating of the purchase state and productKey is done in call_webservice_is_productKey_still_valid.
            if (is_fullgame_purchased())
            {
                //double check with server that the productKey is valid
                StartCoroutine(call_webservice_is_productKey_still_valid(GameDataManager.m_game_data.ProductKey, GameDataManager.m_game_data.PlayerId));
                //can do the check async, it should not matter. the only impact is for the level new-color which just indicates that the user must play(finish) more levels
                return;
            }
            // Reached whenever is_fullgame_purchased fails, except for the no-purchase, no-key
            // case handled above. The purchase markers are cleared first, so until the reply
            // arrives the game runs as the free version.
            mark_game_as_not_purchased();
            StartCoroutine(call_webservice_is_productKey_still_valid(GameDataManager.m_game_data.ProductKey, GameDataManager.m_game_data.PlayerId));
        }

        public IEnumerator call_webservice_get_announcements()
        {
            // The request needs the current product's id and free-level count, so nothing is sent
            // until a product is loaded. update_products_with_server_data calls this only after it
            // has tried to make sure a product is active.
            if (GameDataManager.m_product == null)
            {
                Debug.Log("we will not get announcements since we dont have a product yet");
                yield break;
            }
            Debug.Log("we will now get announcements");

            string username = System.Environment.UserName;
            string machineName = Environment.MachineName;
            var domain = get_envDomain_and_version();

            var product_key = GameDataManager.m_game_data.ProductKey;
            bool has_product_key = !string.IsNullOrEmpty(product_key);
            bool has_valid_product_key = is_fullgame_purchased();
            // A key that is stored but fails is_fullgame_purchased is reported to the server as
            // expired. No key at all is reported as neither valid nor expired.
            bool product_key_expired = !has_valid_product_key && has_product_key;

            // -1 is sent when find_leading_player returns a negative index. Otherwise the leading
            // sub-player's highest finished level index is sent.
            int max_level_finished = -1;
            var player_number = CharacterSelectScript.find_leading_player();
            if (player_number >= 0)
            {
                max_level_finished = GameDataManager.m_product_game_data.subPlayers[player_number].highest_levelIndex_finished;
            }

            // The object array alternates parameter names and their values. The reply goes to
            // webservice_announcements_result and a failure to webservice_announcements_failed,
            // both on this component.
            yield return JUtilities.get_request($"{m_webserver_url}/Players" + "/GetAnnouncements",
                           webservice_announcements_result, webservice_announcements_failed,
                new object[]
                {
                "AppVersion", (int)JUtilities.m_client_version,
                "ClientOS", SystemInfo.operatingSystem,
                "UnityPlatform", Application.platform.ToString(),
                "SessionsCounter", GameDataManager.m_game_data.SessionsCounter,
                "has_valid_product_key", has_valid_product_key,
                "productKey_expired", product_key_expired,

                "PlayerId", GameDataManager.m_game_data.PlayerId,
                "ProductId", GameDataManager.m_product.ProductId,
                "max_level_finished_index", max_level_finished,
                "num_of_levels", -1,
                "num_of_free_levels", GameDataManager.m_product.NumOfFreeLevels,
                "last_time_called_for_announcement", GameDataManager.m_game_data.last_time_fetched_announcements,
                "installation_date", GameDataManager.m_game_data.time_application_was_first_run,


                "MasterCode", JUtilities.m_master_code,
                "ClientUsername", username,
                "ClientMachine", machineName,
                "ClientDomain", domain,
                });
        }

        /// <summary>
        /// A failure is only logged. m_show_announcements and the last fetch time keep their
        /// previous values.
        /// </summary>
        void webservice_announcements_failed(string webservice_reply)
        {
            Debug.Log("webservice_announcements_failed() webservice_reply=" + webservice_reply);
        }

        void webservice_announcements_result(string webservice_reply)
        {
            // The fetch time is recorded before the null checks, so a reply that deserializes to
            // null or has no announcements array still counts as a fetch. m_show_announcements is
            // then cleared and set again only when at least one announcement arrived.
            // switch_to_LevelMap shows the stored sequence and clears the flag.
            var store_result = JsonConvert.DeserializeObject<WebserviceGetAnnouncementsRes>(webservice_reply);
            GameDataManager.m_game_data.last_time_fetched_announcements = DateTime.UtcNow;

            if (store_result == null || store_result.announcements == null)
            {
                return;
            }


            GameDataManager.m_show_announcements = false;
            Debug.Log($"got {store_result.announcements.Length} announcements");
            if (store_result.announcements.Length == 0)
            {
                return;
            }
            GameDataManager.m_show_announcements = true;

            //store messages 
            string[] titles = new string[store_result.announcements.Length];
            string[] messages = new string[store_result.announcements.Length];

            for (int i = 0; i < store_result.announcements.Length; i++)
            {
                titles[i] = store_result.announcements[i].Title;
                messages[i] = store_result.announcements[i].Text;
            }

            MessageBox.store_sequence_of_messages(titles, messages);
        }

        public IEnumerator call_webservice_is_productKey_still_valid(string productKey, long playerId)
        {

            Debug.Log("ProductKey- we will now verify productKey");

            // create encrypted unique ack number send to server
            DateTime now = DateTime.UtcNow;
            // The checksum ties this request to the current PlayerId and the given key, and it
            // travels as the Code parameter.
            ulong ackc = JUtilities.create_string_md5_checksum($"{GameDataManager.m_game_data.PlayerId}_{productKey}");
            long Codet = (long)(now - new DateTime(2023, 1, 1)).Milliseconds;
            // Stamped before the request is sent, so it records the attempt even when no reply
            // ever arrives.
            GameDataManager.m_game_data.last_time_checked_is_productKey_valid = now;

            string username = System.Environment.UserName;
            string machineName = Environment.MachineName;
            var domain = get_envDomain_and_version();

            yield return JUtilities.get_request($"{m_webserver_url}/PianoPatrol" + "/UnlockProductKey",
                webservice_is_productKey_still_valid_result, webservice_is_productKey_still_valid_call_failed,
                new object[]
                {
                    "ProductKey",productKey,
                    "PlayerId",playerId,
                    "MasterCode", JUtilities.m_master_code,
                    "Code",    ackc,
                    "Codet", Codet,
                    "VerifyProductKeyStillValidMode", true,
                    "ClientUsername",username,
                    "ClientMachine",machineName,
                    "ClientDomain",domain,
                });
        }

        void webservice_is_productKey_still_valid_call_failed(string webservice_reply)
        {
            try
            {
                // The failure body is parsed as the same reply type to pull out its error text. A
                // parse exception is caught and logged, so this failure path cannot throw in turn.
                var res = JsonConvert.DeserializeObject<JProductLicense.WebserviceUnlockProductKeyRes>(webservice_reply);

                string error = null;
                if (res != null)
                {
                    error = res.error;
                }
                Debug.Log("Webservice UnlockProductKey failed. error=" + error);
            }
            catch (Exception ex)
            {
                Debug.Log("webservice_is_productKey_still_valid_call_failed() ex=" + ex);
            }
        }

        void webservice_is_productKey_still_valid_result(string webservice_reply)
        {
            var store_result = JsonConvert.DeserializeObject<JProductLicense.WebserviceUnlockProductKeyRes>(webservice_reply);

            // The check cycle is stored and saved before any validity test. A new server value is
            // therefore kept even when the rest of the reply is rejected below.
            if (store_result != null && GameDataManager.m_game_data.ProductKey_CheckCycle_inDays != store_result.ProductKey_CheckCycle_inDays)
            {
                GameDataManager.m_game_data.ProductKey_CheckCycle_inDays = store_result.ProductKey_CheckCycle_inDays;

                // this will save also last_time_checked_is_productKey_valid && last_time_checked_is_productKey_valid changed in call_webservice_is_productKey_still_valid()
                GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
            }

            // A null reply, an empty key or the server's try-later flag leaves the local purchase
            // state unchanged. A temporary server or network problem therefore neither grants nor
            // revokes the full game.
            bool something_is_wrong = store_result == null || String.IsNullOrEmpty(store_result.productKey);
            if (something_is_wrong || store_result.internal_error_try_later)
            {
                //internet error or internal error etc
                Debug.Log($"ProductKey res.internal_error_try_later={store_result?.internal_error_try_later}  something_went_wrong_should_never_happen={something_is_wrong}");
                return;
            }

            // On an invalid key the purchase markers are cleared, the server's expiration time is
            // stored and saved, and m_ProducktKey_has_expired is raised.
            if (!store_result.is_productKey_valid)
            {
                //ProductKey has expired
                product_key_verify_failed(store_result.expiration_date);
                Debug.Log($"ProductKey has expired. res.is_productKey_valid={store_result.is_productKey_valid}");

                GameDataManager.m_ProducktKey_has_expired = true;
                return;
            }
            // A key the server calls valid must also match the returned ack_check locally. On a
            // mismatch only the expired flag is raised, and the stored purchase markers are left
            // as they were.
            if (!JProductLicense.validate_product_key_with_its_ulong_encrypted(store_result.productKey, store_result.ack_check))
            {
                JLogger.Instance.JDebug_Error($"ProductKey encryption check failed, but res.is_productKey_valid==true. this cant be !", "ProductKey", JLogger.WarningLevel.L3_Important);
                GameDataManager.m_ProducktKey_has_expired = true;
                return;
            }

            // This is the only path here that writes a new key, check value and expiration, which
            // are the values check_product_key_extra_verifications later tests.
            product_key_verify_success(store_result.productKey, store_result.ack_check, store_result.expiration_date, store_result.ProductKey_CheckCycle_inDays);
        }

        void product_key_verify_failed(DateTime expiration_date)
        {
            // Clears the purchase markers first, then stores the server's expiration time and
            // saves the master data.
            mark_game_as_not_purchased();

            GameDataManager.m_game_data.ProductKey_expiration_time = expiration_date;
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
        }

        void product_key_verify_success(string ProductKey, ulong ack_check, DateTime expiration_date, int ProductKey_CheckCycle_inDays)
        {
            // Stores everything is_fullgame_purchased checks later: the key and its encrypted
            // value for validate_product_key_with_its_ulong_encrypted, and the expiration time
            // that is compared against the current UTC time. It then records the ProductKey
            // purchase type and saves.
            GameDataManager.m_game_data.ProductKey = ProductKey;
            GameDataManager.m_game_data.ProductKey_Encrypted = ack_check;
            GameDataManager.m_game_data.ProductKey_expiration_time = expiration_date;
            GameDataManager.m_game_data.last_time_made_sure_productKey_is_valid = DateTime.UtcNow;
            GameDataManager.m_game_data.ProductKey_CheckCycle_inDays = ProductKey_CheckCycle_inDays;

            mark_game_has_been_purchased_internal(LevelManager.ProductPurchaseType.ProductKey.ToString());
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

            Debug.Log("ProductKey was verified successfully");
        }

        private void save_all_musicXML_to_disk_for_JJ_only()
        {
            // Runs only when JUtilities.is_it_JJ_player accepts the PlayerId. It writes every
            // level's musicXML, then a text description into the folder the first step returns.
            // That folder is null when it already existed, and then no description is written
            // either.
            if (JUtilities.is_it_JJ_player(GameDataManager.m_game_data.PlayerId))
            {
                string product_folder = save_levels_music_xml_to_disk(GameDataManager.m_product.ProductId, GameDataManager.m_product.Version, GameDataManager.m_product.Title,GameDataManager.m_all_levels);
                save_product_detailed_text_description(GameDataManager.m_product, GameDataManager.m_all_levels, product_folder);
            }
        }

        public static string get_envDomain_and_version()
        {
            // Returns only the client version text when the domain is null or equal to the machine
            // name. Otherwise it appends ":" and the domain, so a domain named CORP gives the
            // version text followed by ":CORP".
            var domain = Environment.UserDomainName;
            if (domain == Environment.MachineName || domain == null)
            {
                return JUtilities.m_client_version.ToString();
            }
            return JUtilities.m_client_version.ToString() + ":" + domain;
        }

        private string get_SyncProduct_url(List<int> download_products = null)
        {
            string UAanalytics_userid = AnalyticsService.Instance.GetAnalyticsUserID();
            // The checksum is built from PlayerId and the analytics user id and is sent as Code,
            // next to those two values.
            ulong ackc = JUtilities.create_string_md5_checksum($"{GameDataManager.m_game_data.PlayerId}_{UAanalytics_userid}");
            var Codet = (long)((DateTime.UtcNow - new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Milliseconds);
            var domain = get_envDomain_and_version();

            // Each stored product is sent as three values: id, version and this constant. The
            // whole list is therefore one flat comma-separated string.
            string productVersions = "1";

            StringBuilder client_products = new StringBuilder();
            int defaultProductGroupID = GameDataManager.DEFAULT_PRODUCT_GROUP;
            // With an explicit id list, each id is sent with version 0 and the default product
            // group becomes -1. sync_products_success treats a reply whose defaultGroupId is -1 as
            // a download the user asked for. Example: ids 9 and 12 give "9,0,1,12,0,1".
            if (download_products != null)
            {
                defaultProductGroupID = -1;
                foreach (var productId in download_products)
                {
                    client_products.Append($"{productId},0,1,");
                }
            }
            else
            {
                // Without a list the stored descriptions are sent. Example: product 1 at version 3
                // and product 5 at version 2 give "1,3,1,5,2,1" once the trailing comma is cut.
                foreach (var prod in GameDataManager.m_game_data.product_descriptions)
                {
                    client_products.Append($"{prod.ProductId},{prod.Version},{productVersions},");
                }
            }

            if (client_products.Length > 0)
            {
                //remove last ,
                client_products.Length--;
            }

            // A relative path with its query string. sync_products puts m_webserver_url and a
            // slash in front. Values are inserted as they are, with no URL encoding.
            return $"PianoPatrol/SyncProducts?ProductKey={GameDataManager.m_game_data.ProductKey}&client_products={client_products}&defaultProductGroup={defaultProductGroupID}&PlayerId={GameDataManager.m_game_data.PlayerId}&UAUserId={UAanalytics_userid}&MasterCode={JUtilities.m_master_code}&Code={ackc}&Codet={Codet}&EnvUsername={Environment.UserName}&EnvMachine={Environment.MachineName}&EnvDomain={domain}";

        }

        public void sync_products(List<int> download_products = null)
        {
            // When offline with a non-default product loaded, this returns silently and the game
            // keeps its local data. With no product, or only the default one, the user is told
            // that vital data is missing.
            if (!JUtilities.check_internet_access())
            {
                if (!is_default_product_being_used() && GameDataManager.m_product != null)
                {
                    return;
                }
                JLogger.Instance.JDebug_Log("Product Download", JLogger.WarningLevel.L1_Fatal, "No internet connection. No product so using the default product !", true);
                MessageBox.Show("No Internet access", "Please connect to the internet and run the application again. The application is missing vital data and will not run correctly");
                return;
            }
            string url = m_webserver_url + "/" + get_SyncProduct_url(download_products);

            // Returns at once. The reply arrives later in sync_products_success or
            // sync_products_failed on this component.
            StartCoroutine(JUtilities.get_request(url, sync_products_success, sync_products_failed));
        }

        void sync_products_failed(string text)
        {
            JLogger.Instance.JDebug_Error("Failed to sync products. host=" + m_webserver_url + " error=" + text);
            // If the course slots were never built, they are built from local data and the map is
            // refreshed, so the menus still work after a failed sync.
            if (m_courses_class.m_courses == null || m_courses_class.m_courses.Count == 0)
            {
                m_courses_class.build_courses_slots();
                Mirelix.MapController.update_map();
            }
        }

        public void init_level_manager()
        {
            // Sets the static component references and shows the panels screen. It must run before
            // any product sync reply arrives, because those handlers use m_courses_class.
            m_always_on_canvas.SetActive(true);

            set_refrences_to_classes();
            switch_to_Panels();

            LeftPanel.show_left_panel(true);
        }

        public void sync_products_success(string text)
        {
            var res = JsonConvert.DeserializeObject<SyncProducts_Result>(text);

            string error;
            List<string> products_with_problems;
            // error comes back as an empty string rather than null when nothing failed, hence the
            // IsNullOrEmpty test below. valid_products may be null when the reply carried no
            // product packages.
            var valid_products = get_SyncProducts_valid_products(res, out error, out products_with_problems);

            if (products_with_problems.Count > 0)
            {
                JLogger.Instance.JDebug_Error($"product ids with problems= {string.Join(',', products_with_problems)} (a total of {products_with_problems.Count})");
            }

            if (!string.IsNullOrEmpty(error))
            {
                JLogger.Instance.JDebug_Error("Failed to sync products, error=" + error);
                // The message is shown but processing continues. PlayerId, the logging settings
                // and any valid products are still applied afterwards.
                show_SyncProducts_failed_message(error, valid_products, products_with_problems);
            }

            JLogger.set_logging_parameters(res.client_log_configuration);
            if (GameDataManager.m_game_data.PlayerId > 0 && (GameDataManager.m_game_data.PlayerId != res.PlayerId))
            {
                JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe,
                    $"PlayerId was changed ! before we had {GameDataManager.m_game_data.PlayerId} now we switch to {res.PlayerId}. The server should have returned the same PlayerId in GetProduct call !!!");
            }

            // Remote parameters replace the stored ones before PlayerId is written, so the single
            // save below keeps both.
            process_remote_parameters(res.remote_parameters, GameDataManager.m_game_data.RemoteConfigurationParameters);

            //always fetch PlayerId even if fetch of product data failed
            GameDataManager.m_game_data.PlayerId = res.PlayerId;
            Debug.Log("server returned PlayerId=" + res.PlayerId.ToString());
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

            //we can here decide whether to sync others products or maybe switch product

            update_products_with_server_data(valid_products, res.productIDs_to_remove);

            // main menu construction
            if (m_courses_class.m_courses == null || m_courses_class.m_courses.Count == 0)
            {
                // Course slots are built only after the products are updated, so the first build
                // uses the synced data.
                m_courses_class.build_courses_slots();
                Mirelix.MapController.update_map();
            }

            // A reply to a user-requested download: the user is told what arrived and taken to the
            // Products panel. When exactly one product arrived, it becomes the current product.
            if (res.defaultGroupId == -1)
            {//-1 means that this operation was done by user and so we should inform user of what was done  and switch to products panel
                valid_products = valid_products ?? new List<Product_data>();
                // The helper returns the body and gives the title through its out parameter. Here
                // the local named title therefore holds the body and message holds the title.
                // MessageBox.Show takes the title first, as its other calls in this class show.
                var title = get_text_for_products_downloed_successfully(valid_products, out var message);
                MessageBox.Show(message, title);
                //if one product was downloaded then switch to it
                if (valid_products.Count == 1)
                {
                    GameDataManager.switch_currently_used_product(valid_products[0]);
                }

                switch_to_Panels("Products");
            }
        }

        /// <summary>
        /// Parses "key,value;key,value" pairs into the remote configuration parameters. Keys are stored in lower case
        /// </summary>
        private void process_remote_parameters(string remote_parameters, Dictionary<string, string> remoteConfigurationParameters)
        {
            // A null dictionary is left alone. Otherwise it is cleared before parsing, so an empty
            // or missing server string removes every previous parameter. Example: "Speed,2;
            // ;x;A,,B" yields only speed=2. Blank parts, parts without exactly one comma, and
            // empty keys or values are skipped. A later duplicate key overwrites an earlier one.
            if (remoteConfigurationParameters == null)
            {
                return;
            }
            remoteConfigurationParameters.Clear();
            if (string.IsNullOrWhiteSpace(remote_parameters))
            {
                return;
            }

            foreach (var parameter in remote_parameters.Split(';'))
            {
                var trimmed_parameter = parameter.Trim();
                if (string.IsNullOrEmpty(trimmed_parameter))
                {
                    continue;
                }
                var key_value = trimmed_parameter.Split(',');
                if (key_value.Length != 2)
                {
                    continue;
                }
                var key = key_value[0].Trim();
                var value = key_value[1].Trim();
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                {
                    continue;
                }
                key = key.ToLower();
                remoteConfigurationParameters[key] = value;
            }
        }

        private static string get_text_for_products_downloed_successfully(List<Product_data> valid_products, out string title)
        {
            // Picks the title and body by count. Zero products gives wording that depends on
            // is_fullgame_purchased, one names the product, and more give a numbered list.
            // Example: products A and B give the title "2  Programs were downloaded successfully"
            // and a body listing "1. A" and "2. B".
            if (valid_products.Count == 0)
            {
                title = "No products were downloaded";
                if (is_fullgame_purchased())
                {
                    return
                          "No products were downloaded.\r\n"
                        + "This could be a temporary error. Please try again later. If the issue persists, please contact our support team."
                        ;
                }
                return "No products were downloaded.\r\n"
                        + "This may be because this musical program requires a licensed version of PianoPatrol. "
                        + "It could also be a temporary error. Please try again later or purchase the full version of PianoPatrol."
                        ;
            }
            if (valid_products.Count == 1)
            {
                title = "1 Program was downloaded successfully";
                return "Downloaded product:\r\n" + valid_products[0].Title;
            }

            title = $"{valid_products.Count}  Programs were downloaded successfully";
            StringBuilder message = new StringBuilder();
            message.Append("Downloaded products:\r\n\r\n");
            for (int i = 0; i < valid_products.Count; i++)
            {
                var valid_product = valid_products[i];
                message.Append($"{i + 1}. {valid_product.Title}\r\n");
            }
            return message.ToString();
        }

        private void update_products_with_server_data(List<Product_data> valid_products, List<int> productIDs_to_remove)
        {
            // Snapshot of the product ids stored before this sync, so a product counts as new only
            // if it was missing beforehand.
            var client_products = get_client_products_hashSet();

            bool something_changed = false; ;
            //add the updated and add new products from valid_products
            if (valid_products != null)
            {
                //check for additions
                JLogger.Instance.JDebug_Log("SyncProducts success", JLogger.WarningLevel.L7_Comment,
                    $"Downloaded or synced {valid_products.Count} products",
                    true);
                // Each product is cleaned before it is saved: bad courses are dropped and levels
                // are sorted by CourseIndex. Later loads and level counts therefore see the
                // cleaned data. Any valid product, even an unchanged one, counts as a change.
                foreach (var product in valid_products)
                {
                    something_changed = true;
                    remove_null_courses(product); // remove wrong courses 
                    sort_product_levels(product);
                    GameDataManager.SaveProductJson(product);

                    bool is_this_a_new_product_that_was_downloaded = false;
                    if (!client_products.Contains(product.ProductId))
                    {
                        var number_of_levels = get_number_of_levels(product);

                        var product_description = new ProductDescription(product.ProductId, product.Version, number_of_levels,
                            product.is_default_product, product.Title, product.Description, product.IsFree, null);
                        // A newly downloaded product with this id goes to index 0 and becomes the
                        // current product at the end of this iteration. Other new products are
                        // appended and are not selected here.
                        if (product.ProductId == VelnefenProductId7)
                        {
                            //should be placed first, with such productid, since this decides on the skin of the main panel  
                            GameDataManager.m_game_data.product_descriptions.Insert(0, product_description);
                            is_this_a_new_product_that_was_downloaded = true;
                        }
                        else
                        {
                            //add last in the product_descriptions
                            GameDataManager.m_game_data.product_descriptions.Add(product_description);
                        }
                    }
                    else
                    { //if the product being synced has a new version, then update relevant fields and Save the json file
                        // For a product already known, its description takes the new version,
                        // level count, title, description and default flag.
                        update_product_description(product);
                    }

                    // If the synced product is the one in use, the in-memory copy is refreshed as
                    // well as the file.
                    if (GameDataManager.m_product != null && product.ProductId == GameDataManager.m_product.ProductId)
                    {
                        GameDataManager.update_currently_used_product(product);
                    }

                    if (is_this_a_new_product_that_was_downloaded)
                    {
                        GameDataManager.switch_currently_used_product(product);
                    }
                }
            }

            // Removal receives valid_products, so any id that was both sent and listed for removal
            // is kept.
            bool is_CurrentProduct_on_server_removed = remove_products_according_to_server_result(productIDs_to_remove, valid_products);

            if (something_changed || is_CurrentProduct_on_server_removed)
            {
                // The master file is saved and the products panel rebuilt only when something
                // changed. The panel is rebuilt only while its Instance exists.
                GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

                if (ProductsPanel.Instance != null)
                {
                    ProductsPanel.Instance.build_product_panel();
                }
            }

            // These calls warn about or repair a missing or default product. The musicXML export
            // and the announcements request then run with the product in place.
            warn_of_default_product_is_still_in_use();
            make_sure_there_is_one_product_active(valid_products);

            save_all_musicXML_to_disk_for_JJ_only();

            get_announcements();
        }

        /// <summary>
        /// Adds up the levels of every course. Only products with id 1 or lower also count the
        /// generated basic courses enabled by flags in m_game_data. Example: product 1 with courses
        /// of 10 and 5 levels, with create_basic_course set and 8 definitions, gives 23. Courses
        /// and their Levels must be non-null, which remove_null_courses ensures before this is
        /// called during a sync.
        /// </summary>
        private static int get_number_of_levels(Product_data product)
        {
            if (product == null) return 0;

            int number_of_levels = 0;
            foreach (var course in product.Courses)
            {
                number_of_levels += course.Levels.Length;
            }

            if (product.ProductId > 1)
                return number_of_levels;

            //do that only for the basic product since those course can be taken away 
            if (GameDataManager.m_game_data.create_basic_course)
            {
                //add the number of levels we just created besides the levels that exist
                number_of_levels += CourseGenerator.m_basic_course_definition.Count;
            }
            if (GameDataManager.m_game_data.create_basic_F_course)
            {
                //add the number of levels we just created besides the levels that exist
                number_of_levels += CourseGenerator.m_basic_F_course_definition.Count;
                number_of_levels += CourseGenerator.m_second_basic_F_course_definition.Count;
            }

            return number_of_levels;
        }

        private static void update_product_description(Product_data product)
        {
            // A missing description is logged and nothing else changes.
            var product_description = get_product_description(product.ProductId);
            if (product_description == null)
            {
                JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe, $"Failed to find product description for product {product.ProductId}");
                return;
            }

            product_description.Version = product.Version;
            product_description.NumOfLevels = get_number_of_levels(product);
            product_description.Title = product.Title;
            product_description.Description = product.Description;
            product_description.is_default_product = product.is_default_product;
        }

        /// <summary>
        /// Linear search that returns the first description with the id, or null when there is
        /// none.
        /// </summary>
        public static ProductDescription get_product_description(int product_id)
        {
            foreach(var product_description in GameDataManager.m_game_data.product_descriptions)
            {
                if(product_description.ProductId  == product_id)
                {
                    return product_description;
                }
            }
            return null;
        }

        /// <summary>
        /// Product id 1 at version 1 counts as the built-in default. The result is false when no
        /// product is loaded.
        /// </summary>
        private bool is_default_product_being_used()
        {
            if (GameDataManager.m_product == null)
            {
                return false;
            }
            return GameDataManager.m_product.ProductId == 1 && GameDataManager.m_product.Version == 1;
        }

        private void warn_of_default_product_is_still_in_use()
        {
            // Returns quietly when a non-default product is loaded. Otherwise the message depends
            // on whether internet access is available at this moment.
            if (!is_default_product_being_used() && (GameDataManager.m_product != null))
            {
                return;
            }
            if (!JUtilities.check_internet_access())
            {
                JLogger.Instance.JDebug_Log("Product Download", JLogger.WarningLevel.L1_Fatal, "No internet connection. No product so using the default product !", true);
                MessageBox.Show("No Internet access", "Please connect to the internet and run the application again. The application is missing vital data and will not run correctly");
            }
            else
            {
                JLogger.Instance.JDebug_Log("Product Download", JLogger.WarningLevel.L1_Fatal, "No product and also failed to download product so using default product !!! There is internet access but maybe limited", true);
                MessageBox.Show("Failed getting product updates",
                  "Please check you Internet connection, If you have Internet access try to run the application later (mybe one of our servers is down). The application is missing vital data and will not run correctly");
            }
        }

        private void make_sure_there_is_one_product_active(List<Product_data> valid_products)
        {
            // Nothing happens when a product is loaded. Otherwise the first valid downloaded
            // product is selected. If there is none, only the error log and a message remain and
            // no product is set.
            if (GameDataManager.m_product != null) return;

            JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe, "GameDataManager.m_product == null .This should never happen");
            if (valid_products.Count > 0)
            {
                GameDataManager.switch_currently_used_product(valid_products[0]);
                return;
            }
            var is_internet_connection = JUtilities.check_internet_access();
            JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe,
                "We dont have a product and we didnt get any valid products from the server. And we didnt even managed to use the default product !!! Internet connection=" + is_internet_connection);
            if (!is_internet_connection)
            {
                JLogger.Instance.JDebug_Log("Product Download", JLogger.WarningLevel.L1_Fatal, "No internet connection. No product and also failed to download product and also failed to set default product !!!", true);
                MessageBox.Show("No Internet access", "Please connect to the internet and run the application again. The application is missing vital data and will not work without Internet connection");
            }
            else
            {
                JLogger.Instance.JDebug_Log("Product Download", JLogger.WarningLevel.L1_Fatal, "No product and also failed to download product and also failed to set default product !!! There is internet access but maybe limited", true);
                MessageBox.Show("Failed getting product updates", "Please check you Internet connection, If you have Internet access try to run the application later (mybe one of our servers is down). The application is missing vital data and will not run correctly");
            }
        }

        private static HashSet<int> get_client_products_hashSet()
        {
            // Builds the set of stored product ids so that membership tests do not scan the list.
            var client_products = new HashSet<int>(GameDataManager.m_game_data.product_descriptions.Count);
            foreach (var product_id in GameDataManager.m_game_data.product_descriptions)
            {
                client_products.Add(product_id.ProductId);
            }

            return client_products;
        }

        public bool remove_products_according_to_server_result(List<int> productIDs_to_remove, List<Product_data> valid_products)
        {// remove products 

            // Returns false only when there is nothing to remove. When a single product remains,
            // it returns whether the list held more than one entry at the start. Every other path,
            // including a caught exception, returns true.
            bool something_changed = true;
            try
            {
                if (productIDs_to_remove == null || productIDs_to_remove.Count == 0)
                {
                    return false;
                }
                // Ids that also arrived as valid products are taken out of the set, so a product
                // the server has just sent is never deleted.
                var productIds_to_remove_hash = new HashSet<int>(productIDs_to_remove);



                //if valid_products contain a product which should have been removed  - then dont remove
                foreach (var valid_product in valid_products)
                {
                    if (productIds_to_remove_hash.Contains(valid_product.ProductId))
                    {
                        productIds_to_remove_hash.Remove(valid_product.ProductId);
                    }
                }

                //check if current product should be removed. if so we must switch to another product
                bool is_CurrentProduct_on_server_removed = false;
                var productDescriptions_count = GameDataManager.m_game_data.product_descriptions.Count;

                var indexes_of_items_to_remove = new List<int>(productIDs_to_remove.Count);
                // Product 1 is never removed. The current product is only flagged in this pass and
                // handled after the other removals, because the game has to switch away from it.
                for (int i = 0; i < GameDataManager.m_game_data.product_descriptions.Count; i++)
                {
                    var cur_prod_descr = GameDataManager.m_game_data.product_descriptions[i];
                    if (cur_prod_descr.ProductId == 1)
                    {//the product id of the default product is one - this can not be removed
                        continue;
                    }

                    if (cur_prod_descr.ProductId == GameDataManager.m_game_data.current_product_id && productIds_to_remove_hash.Contains(cur_prod_descr.ProductId))
                    {
                        is_CurrentProduct_on_server_removed = true;
                        continue;
                    }

                    if (productIds_to_remove_hash.Contains(cur_prod_descr.ProductId))
                    {
                        indexes_of_items_to_remove.Add(i);
                    }
                }

                //remove from end to start, else it might mess up the indexes of remaining items in the list
                for (int ind = indexes_of_items_to_remove.Count - 1; ind >= 0; ind--)
                {
                    // Stops once a single description remains, so this loop never empties the
                    // list. Each removed description also loses its product file on disk.
                    if (GameDataManager.m_game_data.product_descriptions.Count == 1)
                        break;//at least one object should be in the list. 
                    var productId = GameDataManager.m_game_data.product_descriptions[indexes_of_items_to_remove[ind]].ProductId;

                    GameDataManager.m_game_data.product_descriptions.RemoveAt(indexes_of_items_to_remove[ind]);

                    delete_product_file(productId);
                }

                if (!is_CurrentProduct_on_server_removed)
                {
                    return something_changed;
                }

                // With only one description left, the current product is kept even though the
                // server listed it, since there is nothing to switch to.
                if (GameDataManager.m_game_data.product_descriptions.Count == 1)
                {// if there is only one product in the list it is by design the current product. load it
                    if (GameDataManager.m_game_data.product_descriptions[0].ProductId != GameDataManager.m_product.ProductId)
                    {
                        JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe,
                            $"We have just one product but it is not the currently used product. This should never happen");
                    }
                    return productDescriptions_count > 1;
                }

                //find a product that is available, switch to it!

                //first remove the current product description from the array
                int current_product_index = -1;
                for (int i = 0; i < GameDataManager.m_game_data.product_descriptions.Count; i++)
                {
                    if (GameDataManager.m_game_data.product_descriptions[i].ProductId == GameDataManager.m_game_data.current_product_id)
                    {
                        current_product_index = i;
                        break;
                    }
                }

                if (current_product_index == -1)
                {
                    JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe,
                        $"We didnt find the currently used product in the product_descriptions. This should never happen");
                    return something_changed;
                }
                // The current description and its file are removed. The game then switches to the
                // product now at index 0, loaded from its file.
                GameDataManager.m_game_data.product_descriptions.RemoveAt(current_product_index);
                delete_product_file(GameDataManager.m_game_data.current_product_id);//remove current product file

                GameDataManager.switch_currently_used_product(GameDataManager.LoadGameDataJson_product(GameDataManager.m_game_data.product_descriptions[0].ProductId));

                return something_changed;

            }
            catch (Exception ex)
            {
                JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe,
                    $"Failed to remove products according to server result. error={ex.Message}");
                return something_changed;
            }
        }

        private static void delete_product_file(int product_id)
        {
            // Deletes the product's data file only when a path is known and the file exists. A
            // missing file is ignored.
            var file_path = GameDataManager.get_data_file_name(JFileDataType.Product, product_id);
            if (string.IsNullOrEmpty(file_path)) return;
            if (File.Exists(file_path))
            {
                File.Delete(file_path);
            }
        }
        /// <summary>
        /// Same as delete_product_file, but for the per-product session file.
        /// </summary>
        public static void delete_product_session_file(int product_id)
        {
            var file_path = GameDataManager.get_data_file_name(JFileDataType.ProductSession, product_id);
            if (string.IsNullOrEmpty(file_path)) return;
            if (File.Exists(file_path))
            {
                File.Delete(file_path);
            }
        }

        /// <summary>
        /// Used for logging
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static StringBuilder concatenate_courses_names(Product_data product)
        {
            // Builds "Title(id=N), " for each course, then cuts the final ", ". This expects at
            // least one course, because the builder's Length cannot go below zero.
            var courses = new StringBuilder();
            foreach (var course in product.Courses)
            {
                courses.Append($"{course.Title}(id={course.CourseId}), ");
            }
            courses.Length -= 2;

            return courses;
        }

        private void remove_null_courses(Product_data product)
        {
            // Works in two passes. The first collects the indexes of courses that are null or have
            // null or empty Levels. The second copies the rest, in order, into an array of exactly
            // the right size. Example: five courses with bad ones at indexes 1 and 3 become a
            // three-course array of the former 0, 2 and 4.
            int ind = -1;
            List<int> bad_course_indexes = new List<int>();

            //mark courses that are bad
            foreach (var course in product.Courses)
            {
                ind++;
                if (course == null)
                {
                    bad_course_indexes.Add(ind);
                    continue;
                }
                if (course.Levels == null)
                {
                    bad_course_indexes.Add(ind);
                    continue;
                }
                if (course.Levels.Length == 0)
                {
                    bad_course_indexes.Add(ind);
                    continue;
                }
            }
            if (bad_course_indexes.Count == 0) return;

            JLogger.Instance.JDebug_Error($"Failed to load a course {bad_course_indexes.Count} course/s ! bad course indexes (null courses or with no levels) = {string.Join(",", bad_course_indexes)}");

            //recreate the courses array in the product
            //remove bad courses from courses array in product
            var good_courses = new Course_data[product.Courses.Length - bad_course_indexes.Count];

            ind = 0;
            foreach (var course in product.Courses)
            {
                if (course == null) continue;
                if (course.Levels == null) continue;
                if (course.Levels.Length == 0) continue;
                good_courses[ind] = course;
                ind++;
            }
            product.Courses = good_courses;
        }

        private void sort_product_levels(Product_data product)
        { //we must sort the levels !!! we count on them being sorted

            // Sorts each course's levels in place by CourseIndex. Courses with null Levels are
            // left as they are.
            if (product == null) return;
            if (product.Courses == null || product.Courses.Length == 0) return;

            foreach (var course in product.Courses)
            {
                if (course.Levels != null)
                {
                    Array.Sort(course.Levels, (l1, l2) => l1.CourseIndex.CompareTo(l2.CourseIndex));
                }
            }
        }

        private string get_product_error_str(GetProduct_Result res)
        {
            // Checks the reply, the server error, the product, its courses and then the jic value,
            // in that order. It returns the first problem text, or null when the product passes
            // every check.
            if (res == null) return "didnt get reply from server";
            if (res.error != null) return res.error;
            if (res.product == null) return "didnt get the product";
            if (res.product.Courses == null || res.product.Courses.Length == 0) return "Product has no courses";
            var error = check_product_data_integrity(res.product.jic, res.product.NumOfFreeLevels);
            // in get_first_N_levels in SyncProducts.cs on the server the jic is added. make sure that algorithm works on the client as well
            if (error != null)
            {
                JLogger.Instance.JDebug_Error($"Failed getting product from web api because of jic. jic={res.product.jic} NumOfFreeLevels={res.product.NumOfFreeLevels} jic error=" + error);
                return error;
            }
            JLogger.Instance.JDebug_Log($"Success getting product from web api. jic={res.product.jic} NumOfFreeLevels={res.product.NumOfFreeLevels}", true);
            return null;
        }

        /// <summary>
        /// We need count and order to be valid
        /// </summary>
        /// <param name="res"></param>
        /// <param name="error"></param>
        /// <param name="products_with_problems"></param>
        /// <returns></returns>
        private List<Product_data> get_SyncProducts_valid_products(SyncProducts_Result res, out string error, out List<string> products_with_problems)
        {
            // error starts as null and takes the server error first. Every package problem is then
            // appended to str_error, and error is replaced by that builder's text, which is empty
            // when nothing failed. The method returns null when the reply or its package list is
            // missing.
            error = null;
            products_with_problems = new List<string>();
            if (res == null)
            {
                error = "didnt get reply from server";
                return null;
            }
            if (res.error != null)
            {
                error += res.error + ", ";
            }
            if (res.productPackages == null) return null;
            StringBuilder str_error = new StringBuilder();
            if (!string.IsNullOrEmpty(error))
            {
                str_error.Append(error + ", ");
            }

            var all_products = new List<Product_data>();
            foreach (var productPackage in res.productPackages)
            {
                try
                {
                    // ProductId and is_default_product come from the package and overwrite
                    // whatever the product JSON held. A package that fails to parse is reported by
                    // the package's title, because no product object exists at that point.
                    var product = JsonConvert.DeserializeObject<Product_data>(productPackage.ProductJson);
                    product.ProductId = productPackage.ProductId;
                    product.is_default_product = productPackage.is_default_product;

                    if (product.Courses == null || product.Courses.Length == 0)
                    {
                        str_error.Append($"Product {product.ProductId} has no courses, ");
                        products_with_problems.Add(product.Title);
                        continue;
                    }
                    var error2 = check_product_data_integrity(product.jic, product.NumOfFreeLevels);
                    if (error2 != null)
                    {
                        JLogger.Instance.JDebug_Error($"Failed getting product {product.ProductId} from web api because of jic. jic={product.jic} NumOfFreeLevels={product.NumOfFreeLevels} jic error=" + error2);
                        str_error.Append(error2 + ", ");
                        products_with_problems.Add(product.Title);
                        continue;
                    }

                    all_products.Add(product);
                }
                catch (Exception e)
                {
                    str_error.Append("Failed to parse product json. error=" + e.Message + ", ");
                    products_with_problems.Add(productPackage.Title);
                }
            }

            error = str_error.ToString();

            JLogger.Instance.JDebug_Log($"Success getting products from web api. received updates for {res.productPackages.Count} from which {all_products.Count} are valid. We got delete for {res.productIDs_to_remove.Count} products. error={error}",true);
            return all_products;
        }

        /// <summary>
        /// in get_range_of_levels(long courseId, int from, int numOfFreeLevels) function. in SyncProducts.cs on the server the jic is added. make sure that algorithm works on the client as well
        /// </summary>
        /// <param name="jic"></param>
        /// <param name="num_of_free_levels"></param>
        /// <returns></returns>
        public static string check_product_data_integrity(string jic, int num_of_free_levels)
        {
            // The jic must have at least 20 characters. The number is read from the characters
            // after the first 10 and before the last 7, and the -999 fallback counts as a failure.
            // That number minus 179, integer-divided by 7, must equal the free-level count.
            // Example: a 20-character jic whose characters 10 to 12 read 249 gives (249-179)/7 =
            // 10, which matches 10 free levels. Values 250 to 255 would match as well.
            if (string.IsNullOrEmpty(jic))
            {
                return "Jic is empty !";
            }

            int num_of_characters = jic.Length;
            if (num_of_characters < 20)
            {
                return "Jic is too short !";
            }

            int jic_number = JUtilities.convert_to_int(jic.Substring(10, num_of_characters - 17), -999);
            if (jic_number == -999)
            {
                return "Failed to get jic number!";
            }
            if ((jic_number - 179) / 7 != num_of_free_levels)
            {
                return "jic number mismatch. data was tampered !";
            }

            return null;
        }

        public void show_SyncProducts_failed_message(string error, List<Product_data> valid_products, List<string> products_with_problems)
        {
            // The problem list is shown whenever it is non-empty. The connectivity message follows
            // only when no product at all was valid.
            if (products_with_problems != null && products_with_problems.Count > 0)
            {
                var titles = string.Join(",\r\n", products_with_problems);
                MessageBox.Show("Failed to update some courses",
                                              "There were issues in updating the courses listed below. These products might not be valid and need to be fixed\r\n\r\n" + titles);

            }
            if (valid_products != null && valid_products.Count > 0)
            {
                return;
            }
            if (!JUtilities.check_internet_access())
            {
                MessageBox.Show("No Internet connection", "Failed to update courses. Check your internet connection");
            }
            else
            {
                MessageBox.Show("Updating courses failes", "Failed to update courses. Check your internet connection");
            }
        }

        void set_refrences_to_classes()
        {
            // Each component is stored in a static field, so every class member, static or not,
            // reads the same references.
            m_create_building_class = m_create_buildings_gobj.GetComponent<create_buildings>();
            m_createCity_class = m_createCity_gobj.GetComponent<CreateCity>();
            m_car_class = m_car_gobj.GetComponent<car>();
            m_courses_class = m_courses_panel.GetComponent<Courses>();
        }

        void set_refrences_to_classes_old()
        {
            // Finds the objects by scene path instead of using the serialized fields.
            m_MainGame_gobj = GameObject.Find("MainGame");
            m_LevelMap_gobj = GameObject.Find("LevelMap");
            m_EpicVictoryTop = GameObject.Find("EpicVictory");

            m_create_buildings_gobj = GameObject.Find("MainGame/CreateBuildings");
            m_create_building_class = m_create_buildings_gobj.GetComponent<create_buildings>();
            m_createCity_gobj = GameObject.Find("MainGame/CreateCity");
            m_createCity_class = m_createCity_gobj.GetComponent<CreateCity>();
            m_car_gobj = GameObject.Find("MainGame/Car");
            m_car_class = m_car_gobj.GetComponent<car>();
        }

        public static bool isLastLevel(int levelNum)
        {
            // True only for the index of the last loaded level, which is Count - 1.
            if (levelNum == GameDataManager.m_all_levels.Count - 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool isFreeLevel(int levelNum)
        {
            // Level indexes start at zero, so with NumOfFreeLevels at 10 the indexes 0 to 9 are
            // free.
            if (levelNum < GameDataManager.m_product.NumOfFreeLevels)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool should_do_free_game_complited_party(int levelNum_now_completed)
        {
            //if level num is not last one in free levels section
            if (levelNum_now_completed != GameDataManager.m_product.NumOfFreeLevels - 1)
            {
                return false;
            }
            if (is_fullgame_purchased())
            {
                return false;
            }

            return true;
        }

        public static bool is_fullgame_purchased()
        {
            // Three checks in sequence: the stored marker, the stored purchase type, and for key
            // purchases the key's encrypted value and expiration. A Google purchase type skips the
            // key checks.
            if (PlayerPrefs.GetString("GoldCoins") != m_purchase_password) return false;
            var purchase_type = get_purchase_type();
            if (purchase_type == ProductPurchaseType.NoPurchse) return false;
            if (purchase_type == ProductPurchaseType.Google) return true;

            return check_product_key_extra_verifications();
        }

        private static bool check_product_key_extra_verifications()
        {
            if (!JProductLicense.validate_product_key_with_its_ulong_encrypted(GameDataManager.m_game_data.ProductKey, GameDataManager.m_game_data.ProductKey_Encrypted))
            {
                return false;
            }

            // The expiration time is exclusive: at the exact expiration instant the key already
            // counts as invalid.
            if ((DateTime.UtcNow) >= GameDataManager.m_game_data.ProductKey_expiration_time)
            {
                return false;
            }
            return true;
        }

        public static int is_product_still_valid_google_purchase_check()
        {
            // Returns -1 when the store controller or its product list is unavailable, 1 when the
            // full-app product has a receipt, and 0 when that product is missing or has no
            // receipt.
            if (CodelessIAPStoreListener.Instance?.StoreController is null)
            {
                JLogger.Instance.JDebug_Log("Unable to get storeController");
                return -1;
            }

            IStoreController controller = CodelessIAPStoreListener.Instance.StoreController;
            if (controller.products is null)
            {
                JLogger.Instance.JDebug_Log("Unable to get products");
                return -1;
            }

            Product product = controller.products.WithID(BuyFullVersion.m_fullApp_id);


            // this property checks that 1) there is a receipt  2) there is not cancelation_transaction_id
            if (product != null && product.hasReceipt)
            {
                JLogger.Instance.JDebug_Log("product was verified to be valid");
                return 1;
            }
            else
            {
                JLogger.Instance.JDebug_Log("product was found to be canceled !");
                return 0;
            }
        }

        #region GENERIC IAP METHODS
        public static Product get_iap_product()
        {
            // Returns null while the store listener, its controller or its product list is not
            // ready.
            if (CodelessIAPStoreListener.Instance?.StoreController?.products is null)
            {
                return null;
            }

            Product product = CodelessIAPStoreListener.Instance.StoreController.products.WithID(BuyFullVersion.m_fullApp_id);
            return product;
        }

        public static string get_iap_transaction_id()
        {
            // Returns the text "Unknown" when no IAP product is available.
            var product = get_iap_product();
            if (product == null)
            {
                return "Unknown";
            }

            return product.transactionID;
        }

        public static void report_user_canceled_purchased_and_continue_playing()
        {//user canceled - but user will continue playing

            //cancelation may be called twice
            if (m_purchase_cancelation_reported)
            {
                return;
            }

            // Logs the transaction id of the full-app product after the user cancels.
            string transid = get_iap_product().transactionID;
            JLogger.Instance.JDebug_Log("user canceled has this trans_id: " + transid);
        }
        #endregion

        /// <summary>
        /// someone actually purchased the product - and device is logged in and a receipt was returned
        /// </summary>
        public static void mark_game_has_been_purchased(Product product)
        {
            // Records a Google purchase and flags that a new level should be unlocked.
            // switch_to_LevelMap acts on that flag.
            mark_game_has_been_purchased_internal(ProductPurchaseType.Google.ToString());
            GameDataManager.m_need_to_unlock_a_new_level = true;
        }

        /// <summary>
        /// this function is just for reseting game state when it is detected that user has canceled purchased - and is about to continue to playing free version
        /// </summary>
        public static void mark_game_as_not_purchased()
        {
            // Writing a value other than the marker is what makes is_fullgame_purchased fail its
            // first check. The pro UI is hidden as well.
            PlayerPrefs.SetString("GoldCoins", "100");
            PlayerPrefs.SetString("PType", ProductPurchaseType.NoPurchse.ToString());
            LeftPanel.show_pro_version(false);
        }

        public static void mark_game_has_been_purchased_internal(string purchase_type)
        {
            // Writes both PlayerPrefs values that is_fullgame_purchased reads first, then shows
            // the pro UI.
            PlayerPrefs.SetString("PType", purchase_type);
            PlayerPrefs.SetString("GoldCoins", m_purchase_password);
            LeftPanel.show_pro_version(true);
        }

        public enum ProductPurchaseType
        {
            NoPurchse,
            Google,
            ProductKey
        }

        public static ProductPurchaseType get_purchase_type()
        {
            // Maps the stored text back to the enum by name. Any text that matches neither
            // NoPurchse nor ProductKey, including an empty one, returns NoPurchse.
            string purchase_type = PlayerPrefs.GetString("PType");
            if (string.IsNullOrEmpty(purchase_type))
            {
                return ProductPurchaseType.NoPurchse;
            }
            if (purchase_type == ProductPurchaseType.NoPurchse.ToString())
            {
                return ProductPurchaseType.NoPurchse;
            }
            if (purchase_type == ProductPurchaseType.ProductKey.ToString())
            {
                return ProductPurchaseType.ProductKey;
            }
            return ProductPurchaseType.NoPurchse;
        }

        private static bool is_new_level_index_legal(int new_level)
        {
            // Rejects negative or out-of-range indexes, and any jump of more than one past the
            // highest finished level. Example: with highest finished 4, index 5 is accepted and 6
            // is rejected.
            if (new_level < 0)
            {
                JLogger.Instance.JDebug_Log($"trying to switch to a negative level new_level={new_level}  current level = {GameDataManager.GetSubPlayer().current_played_levelIndex}  hiest level =  {GameDataManager.GetSubPlayer().highest_levelIndex_finished}");
                return false;
            }
            if (new_level >= GameDataManager.m_all_levels.Count)
            {
                JLogger.Instance.JDebug_Log($"trying to switch to a out of range level new_level={new_level}  current level = {GameDataManager.GetSubPlayer().current_played_levelIndex}  hiest level =  {GameDataManager.GetSubPlayer().highest_levelIndex_finished}");
                return false;
            }
            if (new_level - GameDataManager.GetSubPlayer().highest_levelIndex_finished > 1)
            {
                JLogger.Instance.JDebug_Error($"Internal bug ! a level was skipped !! we finished level {GameDataManager.GetSubPlayer().current_played_levelIndex} but the previous level finished was {GameDataManager.GetSubPlayer().highest_levelIndex_finished}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// please not that this function is called from level 'chooser'
        /// </summary>
        /// <param name="new_level"></param>
        public static bool update_game_level(int new_level, bool finished_prev_level)
        {
            if (!is_new_level_index_legal(new_level))
            {
                return false;
            }
            // The new index and its course id are saved to the product session file, whether the
            // previous level was won or lost.
            GameDataManager.GetSubPlayer().current_played_levelIndex = new_level;

            JLogger.Instance.JDebug_Log("NewLevel=" + new_level);

            Level_data level_data = GameDataManager.m_all_levels[new_level];
            GameDataManager.GetSubPlayer().last_used_courseId = level_data.CourseId;

            GameDataManager.SaveGameDataJson(JFileDataType.ProductSession); // do this no matter how we got here, win or lose
            return true;
        }

        #region [Panel switching functions]

        public void switch_to_VideoPlayer()
        {
            // Hides every other top-level screen, the tooltip and the left panel before the video
            // object is shown.
            m_GUI_currently_visible = GuiType.VideoPlayer;

            m_panelsTop.SetActive(false);
            m_MainGame_gobj.SetActive(false);
            m_LevelMap_gobj.SetActive(false);
            m_EpicVictoryTop.SetActive(false);

            JToolTip.close_tooltip();
            LeftPanel.show_left_panel(false);

            m_Video_gobj.SetActive(true);
        }

        public void switch_back_to_main_game_from_video(int not_in_use)
        {
            m_GUI_currently_visible = GuiType.MainGame; //we are not going back to map
            m_LevelMap_gobj.SetActive(false);
            m_MainGame_gobj.SetActive(true);
            m_EpicVictoryTop.SetActive(false);
            m_panelsTop.SetActive(false);
            m_Video_gobj.SetActive(false);
        }

        private void switch_to_Panels()
        {
            // Afterwards only the panels root is active. The static overload then chooses which
            // panel inside it is shown.
            m_GUI_currently_visible = GuiType.Panels;

            m_panelsTop.SetActive(true);
            m_MainGame_gobj.SetActive(false);
            m_LevelMap_gobj.SetActive(false);
            m_EpicVictoryTop.SetActive(false);
            m_Video_gobj.SetActive(false);

            JToolTip.close_tooltip(0);
        }

        public static void switch_to_Panels(string panel_name_to_activate)
        {
            // Goes through Instance, so it needs Awake to have run. The panels screen is shown
            // before PanelsManager picks the named panel.
            Instance.switch_to_Panels();
            PanelsManager.switch_panels(panel_name_to_activate);
        }
        public static void switch_to_BuyFullVersionPanel()
        {
            Instance.switch_to_Panels();
            PanelsManager.switch_panels("BuyFullVersionPC");
        }

        public void switch_to_courses_panel()
        {
            switch_to_Panels("Courses");
        }

        // switch to level map, scroll the map to the level currently played
        public void switch_to_LevelMap()
        {
            // Stops the level's metronome and background music and scrolls to the level being
            // played. It then handles a pending level unlock and any stored announcements.
            Metronome.StopMetronome();
            JPianoSounds.StopBgMusic();

            var player = GameDataManager.GetSubPlayer();
            int level_to_scroll = player.current_played_levelIndex;
            switch_to_LevelMap_internal(level_to_scroll);

            //Character should be updated when user switch to the map - since it is visible there besides the children
            PlayerCharacters.Instance.update_buttons_image_with_active_character_sprite(PlayerCharactersSet.m_player_characters[player.active_character_index]);

            // Must run before the unlock check below, because it may clear the unlock flag.
            cancel_unlock_level_if_need_to_purchase();

            if (GameDataManager.m_need_to_unlock_a_new_level)
            {
                unlock_next_level_party();
            }

            // Announcements wait until no other message box is open. The flag is cleared before
            // they are shown, so they appear only once.
            if (GameDataManager.m_show_announcements && !MessageBox.Instance.is_MessageBox_shown())
            {
                GameDataManager.m_show_announcements = false;
                MessageBox.Show_sequence_of_messages();
            }
        }

        private static void cancel_unlock_level_if_need_to_purchase()
        {
            if (!GameDataManager.m_need_to_unlock_a_new_level)
            {
                return;
            }
            // Example: with 10 free levels and highest finished index 9, the next index 10 needs
            // the full game, so without a purchase the pending unlock is dropped.
            if (GameDataManager.m_need_to_unlock_a_new_level && GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1 == GameDataManager.m_product.NumOfFreeLevels && !is_fullgame_purchased())
            {
                GameDataManager.m_need_to_unlock_a_new_level = false;
            }
        }

        private void switch_to_LevelMap_internal(int scroll_to_level)
        {
            LeftPanel.show_left_panel(true);

            J_sound_manager.do_mouse_click();
            LeftPanel.show_press_C_and_E_text(false);
            car.m_is_auto_play = false;
            car.m_is_train_mode = false;
            GuiManager.set_demo_mode(false);

            m_GUI_currently_visible = GuiType.LevelMap;
            m_MainGame_gobj.SetActive(false);
            m_EpicVictoryTop.SetActive(false);
            m_LevelMap_gobj.SetActive(true);
            m_panelsTop.SetActive(false);
            m_Video_gobj.SetActive(false);
            Mirelix.MapController.Instance.m_new_course_panel.SetActive(false);

            Mirelix.MapController.Instance.connect_subPlayers_profiles_to_map_buttons(GameDataManager.m_product_game_data.subPlayers, GameDataManager.m_product_game_data.active_subPlayer);

            //start playing map music
            if (J_sound_manager.get_sound_currently_playing(0) != "Real Pianos - Ice")
            {
                J_sound_manager.play_sound("Real Pianos - Ice", true, 0);
            }
            //we should scroll after connect_subPlayers_profiles_to_map_buttons since it might re-arrange the map buttons -so that it _could_ mess with the scrolling
            //we must do that here since we need the map to be loaded - so that map->height_to_scroll_for_level() works
            Mirelix.MapController.Instance.scroll_map_to_level_button(scroll_to_level, 3);

            LeftPanel.show_left_panel(true);
        }

        public void switch_to_LevelMap_and_move_avatar(int scroll_to_level)
        {
            // Reads the current level's end videos. When there are some, the map switch runs as
            // the video player's callback with the same scroll index.
            int current_level_index = GameDataManager.GetSubPlayer().current_played_levelIndex;
            var level_data = GameDataManager.m_all_levels[current_level_index];

            // we are going straight to the map - no need for blackScene to load
            if (level_data.EndVideos == null || level_data.EndVideos.Length == 0)
            {
                switch_to_LevelMap_and_move_avatar_internal(scroll_to_level);
                return;
            }
            JVideoPlayer.Instance.PrepareAndPlayClip(level_data.EndVideos, switch_to_LevelMap_and_move_avatar_internal, scroll_to_level);
        }

        public void switch_to_LevelMap_and_move_avatar_internal(int scroll_to_level)
        {
            switch_to_LevelMap_internal(scroll_to_level);
        }

        //true when the level currently played is beyond the highest level finished so far
        public static bool did_user_finished_a_new_level_for_the_first_time()
        {
            // Example: highest finished 4 with current 5 gives true; current 4 or lower gives
            // false.
            if (GameDataManager.GetSubPlayer().highest_levelIndex_finished >= GameDataManager.GetSubPlayer().current_played_levelIndex)
            {
                return false;
            }
            return true;
        }

        private void unlock_next_level_party()
        {//player unlocked a new level,so new level must be disaplyed in color, we do it in two stages : animation , then coloring the an-able to a locked level
            // The flag is cleared first, so another map switch cannot start a second party. The
            // lock is removed only after the three sounds finish, in callback_to_remove_lock.
            GameDataManager.m_need_to_unlock_a_new_level = false;

            var sound_manager = J_sound_manager.Instance;
            List<string> sounds = new List<string> { "success 1", "unlocked 2", "new_level_unlocked" };
            sound_manager.play_multiple_sounds_consecutively(sounds, false, null, 0f, callback_to_remove_lock);

            int upcoming_level = GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1;
            Mirelix.MapController.Instance.scroll_map_to_level_button(upcoming_level, 3);
        }

        private void callback_to_remove_lock()
        {
            //unlock the next progress bar
            int upcoming_level = GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1;
            // Works out the next index again at callback time from highest_levelIndex_finished.
            Mirelix.MapController.Instance.unlock_level(upcoming_level);

            //start playing new music
            J_sound_manager.play_sound("Real Pianos - Hope", true);
        }

        //unlocked last level of the whole game 
        private void finished_all_levels_party()
        {
        }

        public void switch_to_MainGame()
        {
            // Also resets the score radials: world y becomes 0 and local x becomes 76, each
            // keeping the other coordinates. Afterwards the active character is recorded as
            // recently used.
            m_GUI_currently_visible = GuiType.MainGame;
            m_LevelMap_gobj.SetActive(false);
            m_MainGame_gobj.SetActive(true);
            m_EpicVictoryTop.SetActive(false);
            m_panelsTop.SetActive(false);
            m_Video_gobj.SetActive(false);

            //move score radial on the Z-axis so it is seen
            Vector3 pos = m_score_radials.transform.position;
            m_score_radials.transform.position = new Vector3(pos.x, 0, pos.z);
            //move score radial on local X-axis to far right side
            Vector3 v = m_score_radials.transform.localPosition;
            m_score_radials.transform.localPosition = new Vector3(76, v.y, v.z);

            LeftPanel.show_left_panel(true);

            add_active_character_to_recently_used_list();
        }
        public void add_active_character_to_recently_used_list()
        {
            var subPlayer = GameDataManager.GetSubPlayer();
            int last_character_number_used = subPlayer.active_character_index;

            // After the update, the pointer is set to the last index of the list.
            add_a_character_number_to_recently_used_list(subPlayer, last_character_number_used);
            m_pointer_to_last_used_character_list = subPlayer.last_characters_used.Count - 1;
        }

        private void add_a_character_number_to_recently_used_list(SubPlayer sub_player, int character_number_to_add)
        {
            // Keeps last_characters_used as a recently-used list with the newest entry last. An
            // empty list gets the first entry, and a character equal to the newest entry changes
            // nothing. A new character is appended after the oldest is dropped when Count exceeds
            // LAST_CHARACTERS_LIST_SIZE. A character already in the list is moved to the end.
            // Example: [2,5,7] with 5 added becomes [2,7,5].
            if (sub_player.last_characters_used.Count == 0)
            {
                sub_player.last_characters_used.Add(character_number_to_add);
                m_pointer_to_last_used_character_list = 0;
                return;
            }

            m_pointer_to_last_used_character_list = sub_player.last_characters_used.Count - 1;
            if (sub_player.last_characters_used[sub_player.last_characters_used.Count - 1] == character_number_to_add)
            {
                return; //we already added this character
            }

            if (!sub_player.last_characters_used.Contains(character_number_to_add))
            {
                //this is the most likely path since this means that this is a new character which isnt in the list 
                if (sub_player.last_characters_used.Count > GameDataManager.LAST_CHARACTERS_LIST_SIZE)
                {//remove oldest
                    sub_player.last_characters_used.RemoveAt(0);
                }
                //add at the end of the list
                sub_player.last_characters_used.Add(character_number_to_add);
                m_pointer_to_last_used_character_list = sub_player.last_characters_used.Count - 1;
                return;
            }

            //just move it to the end
            bool found = false;
            int pointer_to_exisitng_character = int.MaxValue;
            for (int i = 0; i < sub_player.last_characters_used.Count; i++)
            {
                if (sub_player.last_characters_used[i] == character_number_to_add)
                {
                    found = true;
                    pointer_to_exisitng_character = i;
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError($"We already found it in the list so how come we didnt find it. active_character={character_number_to_add} sub_player.last_characters_used.Count={sub_player.last_characters_used.Count}");
                m_pointer_to_last_used_character_list = sub_player.last_characters_used.Count - 1;
                return;
            }

            // Shifts the later entries one place left over the found one, then writes the
            // character at the end. The pointer was already set to the last index above.
            for (int i = pointer_to_exisitng_character; i < sub_player.last_characters_used.Count - 1; i++)
            {
                sub_player.last_characters_used[i] = sub_player.last_characters_used[i + 1];
            }
            sub_player.last_characters_used[sub_player.last_characters_used.Count - 1] = character_number_to_add;
        }

        public void switch_to_EpicVictory(int num_of_stars_achieved, bool new_starCount_high_score, bool unlock_new_level, bool all_game_level_finished, bool do_score_summary)
        {
            // Presets the victory effect selections and switches screens. The main game object is
            // not deactivated here.
            vfxController.m_number_of_stars = num_of_stars_achieved; //this is the total number of stars that the user got in the entire level. we should decide by it how the star image will look like, and do celebration animation,wav,particles accordingly 
            JLogger.Instance.JDebug_Log($"vfxController.m_number_of_stars = {vfxController.m_number_of_stars} num_of_stars_achieved={num_of_stars_achieved}");

            vfxController.currentBgFx = 1;
            vfxController.currentStarFx = 1;
            vfxController.currentStarImage = 4;
            vfxController.m_exit_flag[0] = false;

            m_GUI_currently_visible = GuiType.EpicVictory;
            m_LevelMap_gobj.SetActive(false);
            m_EpicVictoryTop.SetActive(true);
            m_panelsTop.SetActive(false);
            m_Video_gobj.SetActive(false);

            //move score radial on local Y-axis so it wont be so far down
            Vector3 v = m_score_radials.transform.localPosition;
            // The radials move to local x 0 and 50 units up from wherever they are now.
            m_score_radials.transform.localPosition = new Vector3(0, v.y + 50, v.z);

        }

        public void start_level(int level)
        {
            // The flag is raised at once, before the coroutine's first frame, so code that checks
            // it right after this call already sees a level being built.
            m_level_is_being_initialized = true;
            StartCoroutine(start_level_internal(level));
        }

        private IEnumerator start_level_internal(int level)
        {
            // Calling an iterator method only creates the iterator, so this try block covers that
            // creation. The building steps run when the iterator is yielded below, and the flag is
            // cleared after they end.
            IEnumerator it = null;
            try
            {
                it = start_level_internal2(level);
            }
            catch (Exception ex)
            {
                JLogger.Instance.JDebug_Error($"start_level_internal() catch={ex}");
            }
            yield return it;
            m_level_is_being_initialized = false;
        }


        private IEnumerator start_level_internal2(int level)
        {
            // Each stage below is timed with log_if_took_too_long. That call returns the end time,
            // which becomes the next stage's start, so each measurement covers one stage.
            yield return new WaitForSeconds(0.1f);

            DateTime before = DateTime.UtcNow;
            double max_duration = 0;

            // Stops running alpha and color jobs so that none carry over from the previous screen
            // into the new level.
            JAnimateAlphaJob.stop_all_jobs();
            JAnimateColorJob.stop_all_jobs();

            //if user got to level without getting to the map first, then make sure that this function can work
            if (m_GUI_currently_visible != GuiType.MainGame)
            {
                switch_to_MainGame(); //the creation of the level is done assuming we get here from MAP which means we have a MainGame 
            }

            GuiManager.set_demo_mode(false);

            Color text_color = new Color(0.77255f, 0.96471f, 0.062745f);
            Color text_end_color = new Color(0.1545f, 0.19294f, 0.01255f);
            JAnimateColorJob.do_job(MainGameCanvas.Instance.m_Loading_text, text_color, text_end_color, 1, true);
            before = log_if_took_too_long("switch_to_MainGame", before, DateTime.UtcNow, 1, ref max_duration);

            JUtilities.SetActive(m_car_class.m_canvases, "Canvas");
            yield return null;
            before = log_if_took_too_long("Canvas SetActive", before, DateTime.UtcNow, 1, ref max_duration);

            yield return null;

            // must set bpm before building level, since building the xml uses bpm
            Level_data level_data = GameDataManager.m_all_levels[level];
            if (level_data == null)
            {
                JLogger.Instance.JDebug_Error($"start_level_internal2() level_data is null");
                yield break;
            }
            car.m_bpm = level_data.BPM;
            if (car.m_bpm <= 0)
            {
                car.m_bpm = 40;//backward combatability
            }

            //load background music AudioClip for the level - if exists
            yield return load_bg_music_audioClip(level);
            before = log_if_took_too_long("Load bg_music", before, DateTime.UtcNow, 1, ref max_duration);

            //build the level . will start with NoteIndex=0
            m_create_building_class.init_level(level);
            yield return null;
            before = log_if_took_too_long("m_create_building_class.init_level()", before, DateTime.UtcNow, 1, ref max_duration);


            //this should be called here because it initializies the tooltips of the cubes and the tooltips should be initialized only after the level is loaded
            m_createCity_class.init_level(level);
            yield return null;
            before = log_if_took_too_long("m_createCity_class.init_level()", before, DateTime.UtcNow, 1, ref max_duration);

            // The car is initialised after the buildings and city, and its retry setup runs after
            // that, using the current auto-play setting.
            m_car_class.init_level(level);
            yield return null;
            before = log_if_took_too_long("m_car_class.init_level()", before, DateTime.UtcNow, 1, ref max_duration);

            m_car_class.do_Retry_button_initialization(car.m_is_auto_play);
            before = log_if_took_too_long("m_car_class.Retry_button_pressed()", before, DateTime.UtcNow, 1, ref max_duration);

            J_sound_manager.stop_sound();

            before = log_if_took_too_long("activate Start_Panel", before, DateTime.UtcNow, 1, ref max_duration);

            // Stops the loading text's color animation and hides the text once the level is ready.
            JAnimateColorJob.stop_job_and_set_inactive(new GameObject[] { MainGameCanvas.Instance.m_Loading_text });

            JLogger.Instance.JDebug_Log($"start_level_internal() longest section took {Math.Round(max_duration, 2)} seconds");

            // Each of the three musicXML error texts set while building is shown, cut to 300
            // characters, so several boxes can appear.
            if (!string.IsNullOrEmpty(create_buildings.m_building_error_message))
            {
                MessageBox.Show("Erros in musicXML file", JUtilities.TruncateString(create_buildings.m_building_error_message, 300));
            }
            if (!string.IsNullOrEmpty(create_buildings.m_building_order_error_message))
            {
                MessageBox.Show("Erros in musicXML file", JUtilities.TruncateString(create_buildings.m_building_order_error_message, 300));
            }
            if (!string.IsNullOrEmpty(create_buildings.m_building_voices_error_message))
            {
                MessageBox.Show("musicXML file - Size of voices mismatch", JUtilities.TruncateString(create_buildings.m_building_voices_error_message, 300));
            }
        }

        /// <summary>
        /// load background music AudioClip for the level - if exists
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        static IEnumerator load_bg_music_audioClip(int level)
        {
            // Resets the music state and hides both music buttons first, so a level without
            // background music shows neither.
            JPianoSounds.set_bg_music_IsActive(false);
            car.Instance.set_BgMusic_button_color(false, 0);
            car.Instance.m_BgMusic_numberButton.SetActive(false);
            car.Instance.m_BgMusic_button.SetActive(false);

            Level_data level_data = GameDataManager.m_all_levels[level];
            if (level_data == null)
            {
                JLogger.Instance.JDebug_Error($"load_bg_music_audioClip() level_data is null");
                yield break;
            }

            // Cleared here and set again only by Set_active_bg_track when a track is marked
            // selected.
            level_data.bg_music_isActive = false;

            if (level_data.bg_music == null)
            {
                yield break;
            }

            if (level_data.bg_music.Length == 0)
            {
                yield break;
            }

            Set_active_bg_track(level_data);

            car.Instance.m_BgMusic_button.SetActive(true);
            if (level_data.bg_music.Length > 1)
            {
                car.Instance.m_BgMusic_numberButton.SetActive(true);
            }

            // An out-of-range index falls back to the first track. Example: with three tracks,
            // none selected and a stored index of 5, the index becomes 0. That track is loaded and
            // the number shows 1, but the button is not coloured because no track is active.
            if (level_data.bg_music_index < 0)
            {
                level_data.bg_music_index = 0;
            }
            if (level_data.bg_music_index >= level_data.bg_music.Length)
            {
                level_data.bg_music_index = 0;
            }

            Audio_data fake_Audio = level_data.bg_music[level_data.bg_music_index];
            if (fake_Audio == null)
            {
                yield break;
            }
            // Loads the chosen track's file with its tempo, quarter-note offset, volumes and loop
            // flag.
            yield return JPianoSounds.set_bg_music(fake_Audio.Saved_Filename,
                fake_Audio.TrackBPM,
                fake_Audio.QuarterNoteOffset, fake_Audio.TrackVolume,
                fake_Audio.PianoVolume,
                fake_Audio.IsLoop,false);

            // The track number is shown counting from one.
            car.Instance.m_BgMusic_number_text.text = (level_data.bg_music_index + 1).ToString();

            if (!level_data.bg_music_isActive)
                yield break;

            car.Instance.m_BgMusic_button.SetActive(true);
            // The button is coloured only when a track is selected and JPianoSounds reports
            // background music as active.
            if (JPianoSounds.m_is_BgMusic_active)
            {
                int n1 = Buttons_panel.get_level_number_of_BgMusics(level_data);
                car.Instance.set_BgMusic_button_color(true, n1);
            }
        }

        private static void Set_active_bg_track(Level_data level_data)
        {
            //find the first bg_track that is selected
            for (int ind = 0; ind < level_data.bg_music.Length; ind++)
            {
                Audio_data bgaudio = level_data.bg_music[ind];
                if (bgaudio != null && bgaudio.IsSelected)
                {
                    level_data.bg_music_isActive = true;
                    level_data.bg_music_index = ind;
                    return;
                }
            }

        }


        private void save_product_detailed_text_description(Product_data product, List<Level_data> all_levels, string product_folder)
        {
            try
            {
                // Does nothing when any input is null. Any exception while building or writing the
                // file is logged and swallowed.
                if (product_folder == null)
                {
                    return;
                }
                if (product == null)
                {
                    return;
                }
                if (all_levels == null)
                {
                    return;
                }

                // The file name is made valid for the file system and placed in product_folder.
                string filename = $"Detatailed description of Product {product.ProductId} - {product.Title}";
                filename = JUtilities.make_string_a_valid_file_name(filename);
                filename += ".txt";
                string fullpath = Path.Combine(product_folder, filename);
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Program Title: " + product.Title);
                sb.AppendLine("Program Description: " + product.Description);
                sb.AppendLine($"Program Id: {product.ProductId}");
                sb.AppendLine($"Program Version: {product.Version}");
                sb.AppendLine($"Number of courses: {product.Courses.Length}");
                sb.AppendLine($"Total number of levels in program: {all_levels.Count}");
                sb.AppendLine("\r\n");

                sb.AppendLine($"Here is a list of the {product.Courses.Length} courses included in the program");
                sb.AppendLine("\r\n");

                for (int i = 0; i < product.Courses.Length; i++)
                {
                    var course = product.Courses[i];
                    sb.AppendLine($"{i + 1}) Course Title: {course.Title}");
                    sb.AppendLine("Course Description: " + course.Description);
                    sb.AppendLine("\r\n");
                }
                sb.AppendLine("\r\n");

                sb.AppendLine($"Here is a detailed list of the {product.Courses.Length} courses included in the program each with all the levels it includes");
                sb.AppendLine("\r\n");

                // level_number keeps counting across all courses. A level whose CourseId differs
                // from its course is left out and does not use up a number.
                int level_number = 1;
                int course_number = 1;
                foreach (var course in product.Courses)
                {
                    sb.AppendLine("\r\n");

                    sb.AppendLine("Course Number: " + course_number);
                    sb.AppendLine($"Course Id: {course.CourseId}");
                    sb.AppendLine("Course Title: " + course.Title);
                    sb.AppendLine("Course Description: " + course.Description);
                    sb.AppendLine("Course Number of levels: " + course.num_of_levels);
                    sb.AppendLine("\r\n");
                    foreach (var level in course.Levels)
                    {
                        if (level.CourseId == course.CourseId)
                        {//we encounter a case where one of the levels has a courseId that is not from this course.
                         //that might be intentional in using 'virtual' course but that is not supported at the moment 

                            sb.AppendLine("\r\n");

                            sb.AppendLine("Level number: " + level_number);
                            level_number++;
                            sb.AppendLine($"Level Id: {level.LevelId}");
                            sb.AppendLine("Level Title: " + level.Title);
                            sb.AppendLine("Level Title: " + level.Title);
                            sb.AppendLine("Level Description: " + level.Description);
                        }
                    }
                    sb.AppendLine("\r\n");
                    sb.AppendLine("\r\n------------------------------------------\r\n");
                    course_number++;
                }

                File.WriteAllText(fullpath, sb.ToString());
            }
            catch (Exception ex)
            {
                JLogger.Instance.JDebug_Error($"save_product_detailed_text_description() catch={ex}");
            }
        }

        /// <summary>
        /// save all music xml into the disk. needed by PP team to verify musicXMLs
        /// </summary>
        ///  not meant to use on the client side, but if we activate this function for all users, we need it to handle inner score as well
        /// <param name="all_levels"></param>
        /// <returns>the folder of the xmls save</returns>
        private string save_levels_music_xml_to_disk(int productId, int version, string product_title, List<Level_data> m_all_levels)
        {
            if (m_all_levels == null)
            {
                return null;
            }
            try
            {
                // The folder sits under persistentDataPath, then the environment name, then the
                // cleaned name, for example Production followed by MusicXMLs_PID12_Ver3 and the
                // title. An existing folder ends the method with null, so nothing is overwritten
                // and the caller skips the description file.
                string foldername = $"MusicXMLs_PID{productId}_Ver{version}_{product_title}";
                foldername = JUtilities.make_string_a_valid_folder_name(foldername);
                string foldername_fullpath = Path.Combine(Application.persistentDataPath, m_webAPI_env.ToString(), foldername);
                if (Directory.Exists(foldername_fullpath))
                {//this happens when sync products is called for running the powershell script and then app with that product happens to be in the middle of the game
                    return null;
                }
                Directory.CreateDirectory(foldername_fullpath);
                int num_of_times_failed = 0;
                // Levels without XML are skipped. Files are named by zero-padded index and title,
                // so index 7 titled "Waltz@@" becomes "Level007 Waltz.xml" before the name is
                // cleaned. Only the first per-level failure is logged, and the loop carries on
                // past failures.
                for (int i = 0; i < m_all_levels.Count; i++)
                {
                    try
                    {
                        Level_data level_data = m_all_levels[i];
                        if (string.IsNullOrEmpty(level_data.Xml))
                        {
                            continue;
                        }

                        //we replace @@ after we removed the need for them, we can work without them
                        var title = level_data.Title;
                        title = title.Replace("@@", "");

                        string filename = "Level" + i.ToString("D3") + " " + title + ".xml";

                        filename = JUtilities.make_string_a_valid_file_name(filename);
                        File.WriteAllText(Path.Combine(foldername_fullpath, filename), level_data.Xml);

                    }
                    catch (Exception ex)
                    {
                        num_of_times_failed++;
                        if (num_of_times_failed <= 1)
                        {
                            JLogger.Instance.JDebug_Error($"save_levels_music_xml_to_disk() catch={ex}");
                        }
                    }
                }

                return foldername_fullpath;
            }
            catch (Exception ex)
            {
                JLogger.Instance.JDebug_Error($"save_levels_music_xml_to_disk() catch={ex}");
            }
            return null;
        }

        public static DateTime log_if_took_too_long(string section_name, DateTime before, DateTime after, int num_of_seconds_to_report, ref double max_duration)
        {
            // Keeps the longest duration seen in max_duration and logs any section that took at
            // least num_of_seconds_to_report seconds. It returns after, so the caller can use it
            // as the next section's start. Example: 1.34 seconds with a limit of 1 is logged as
            // 1.3.
            var duration = (after - before).TotalSeconds;
            if (duration > max_duration)
            {
                max_duration = duration;
            }
            if (duration >= num_of_seconds_to_report)
            {
                JLogger.Instance.JDebug_Log($"Section {section_name} took {Math.Round(duration, 1)} to complete");
            }
            return after;
        }

        public static string get_online_base_library_url(string assetType)
        {
            // Uses the product's own library URL when one is set, otherwise the fixed library
            // host, and appends assetType in both cases. A product must be loaded.
            var base_url = GameDataManager.m_product.VideoLibraryUrl;
            if (!string.IsNullOrEmpty(base_url))
            {
                return JUtilities.CombineUrls(base_url, assetType);
            }

            return JUtilities.CombineUrls("https://www.media-library.example", assetType);
        }

        #endregion

        //data downloaded be called from requester per level
        //take the clinet audio file, compare it to md5, if different, download again
        #region [CHECK AUDIO FILES IN CLIENT ARE VALID]

        internal void things_to_do_after_all_levels_are_built()
        {
            // Once all levels are built, their background music files are queued for download with
            // their checksums.
            queue_level_bg_music_for_download();

        }

        /// <summary>
        /// Six sample tracks, each with tempo, offset, volumes, key, title and description.
        /// </summary>
        private Audio_data[] m_bg_music_samples = new Audio_data[]
        {
            new Audio_data("song1_C_Minor_BPM120.mp3",120,10,100,100,JMusicKey.C_Minor,"Song 1 - C Minor", "A song in C Minor with a tempo of 120 BPM"),
            new Audio_data("Song2_A_Major_BPM101.mp3",101,10,100,100,JMusicKey.A_Major,"Song 2 - A Major", "A song in A Major with a tempo of 101 BPM"),
            new Audio_data("Song3_D_minor_BPM62.mp3",62,10,100,100,JMusicKey.D_Minor,"Song 3 - D Minor", "A song in D Minor with a tempo of 62 BPM"),
            new Audio_data("Song4_D_Major_BPM85.mp3",85,10,100,100,JMusicKey.D_Major,"Song 4 - D Major", "A song in D Major with a tempo of 85 BPM"),
            new Audio_data("Song6_C_Major_BPM100.mp3",100,10,100,100,JMusicKey.C_Major,"Song 6 - C Major", "A song in C Major with a tempo of 100 BPM"),
            new Audio_data("Song11_C_Major_BPM91.mp3",91,10,100,100,JMusicKey.C_Major,"Song 11 - C Major", "A song in C Major with a tempo of 91 BPM")
        };


        void insert_fake_bg_music()
        {
            // Every level gets the same array instance, so a change to one of its track objects
            // shows in all levels.
            foreach (Level_data l in GameDataManager.m_all_levels)
            {
                l.bg_music = m_bg_music_samples;
            }
        }

        private static void queue_level_bg_music_for_download()
        {
            // get URL of level music for this platform
            // note that Resources path was capitalized dir name
            string url = LevelManager.get_online_base_library_url("Audios/");

            //check if lavel_music is valid 
            foreach (var lmusic in GameDataManager.m_all_levels)
            {
                // For each named track, the MD5 text is converted to a long with 0 as the
                // fallback, stored on the track, and queued with the file's URL.
                if (lmusic.bg_music != null)
                {
                    foreach (var bgm in lmusic.bg_music)
                    {
                        if (bgm != null && !string.IsNullOrEmpty(bgm.Saved_Filename))
                        {
                            bgm.MD5_long = JUtilities.convert_to<long>(bgm.MD5, 0);
                            DownloadAssets.Instance.QueueDownload(url + "/" + bgm.Saved_Filename, bgm.MD5_long);
                        }
                    }
                }
            }
        }

        #endregion


    }
}
