/*
 * Loads and saves the game's persisted state for the static GameDataManager. A per-product JSON
 * file is read into Product_data, and the MasterGameData held in m_game_data is written to and
 * read back from a binary file. Both file paths come from get_data_file_name. Problems are
 * reported through write_error_to_log, which falls back to Unity's console when the JLogger
 * instance is absent. Binary saves run under m_write_to_file_lock, and a successful load replaces
 * m_game_data with the deserialized object.
 */
using Assets.Code;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static partial class GameDataManager
{
    public static void write_error_to_log(string error)
    {
        // The null check lets errors still reach Unity's console before JLogger exists, and the
        // appended text records that the logger was missing.
        if (JLogger.Instance != null)
        {
            JLogger.Instance.JDebug_Error(error, null, JLogger.WarningLevel.L3_Important);
        }
        else
        {
            Debug.LogError(error + ". JLogger.Instance==null !");

        }
    }

    public static Product_data LoadGameDataJson_product(int product_id)
    {
        Product_data ret = null;
        try
        {
            var file_name = get_data_file_name(JFileDataType.Product, product_id);
            bool found_file = false;
            if (!string.IsNullOrEmpty(file_name) && File.Exists(file_name))
            {
                ret = JsonConvert.DeserializeObject<Product_data>(File.ReadAllText(file_name));
                // A parsed file counts as found only if it has a positive Version and at least one
                // course, so an empty or unversioned file is handled exactly like a missing one.
                if (ret != null && ret.Version > 0 && ret.Courses != null && ret.Courses.Length > 0)
                {
                    found_file = true;
                }
            }
            // Without a valid file, product 1 falls back to the hard-coded default product, while
            // any other product id logs an error and returns null.
            if (found_file == true)
            {
                return ret;
            }
            else
            {
                //we should never get here. treating just in case.
                if (product_id == 1)
                {
                    ret = get_DEFAULT_PRODUCT();
                    write_error_to_log($"product {product_id} was not found on disk. Using DEFAULT_PRODUCT (hard coded , product id={ret.ProductId} version={ret.Version}). Happens only running for the first time. Once the server reply , it will be replaced with an updated version ");
                    return ret;
                }
                else
                {
                    write_error_to_log($"product {product_id} was not found on disk. Should never happen unless product file was deleted maually.");
                    return null;
                }
            }
        }
        catch (Exception e)
        {
            JLogger.Instance.JDebug_Error($"Failed to load product {product_id} data from disk. Exception=" + e.Message, null, JLogger.WarningLevel.L3_Important);
            // If parsing had already produced a product with a positive Version, it is still
            // returned, even though its courses were not validated.
            if (ret != null && ret.Version > 0)
            {
                return ret;
            }
            else
            {
                return null;
            }
        }
    }
    public static void SaveGameDataBinary(JFileDataType content_type = JFileDataType.MasterGameDataSession)
    {
        // DateTime.MaxValue marks an unset first-run time, so the first save copies the last-run
        // time into it and later saves leave it alone.
        if (m_game_data.time_application_was_first_run == DateTime.MaxValue)
        {
            m_game_data.time_application_was_first_run = m_game_data.time_application_last_run;
        }
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        string file_name = get_data_file_name(content_type);
        lock (m_write_to_file_lock)
        {
            // The data is serialized into memory first and then written in one call, so if
            // serialization throws, the existing file on disk is not touched.
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, m_game_data);
                File.WriteAllBytes(file_name, ms.ToArray());
            }
        }
    }

    public static MasterGameData m_game_data = new MasterGameData();
    public static ProductGameData m_product_game_data = new ProductGameData();
    public static Product_data m_product = null;
    public static List<Course_data> m_product_courses_with_auto_generated = null;
    static string m_settings_file_name = null;
    static string m_product_file_name = null;
    private static int[] m_keyboard_possible_sizes = { 25, 32, 49, 61, 76, 88, 37, 24 };//contains all the supported sizes we might want to support in the future.
    public static int keyboard3D_num_of_keys = 25;// This is the actual size used at any given time
    public static bool courses_panel_can_be_activated = false;
    public static GameObject panel_waiting_for_loading_to_complete = null;
    public static GameObject m_loading_panel_back_button_target_panel = null;
    public static bool m_need_to_unlock_a_new_level = false;
    public static bool m_is_playing_in_demo_mode = false;
    public static int m_lowest_level_speed = 100;
    private static NoteNaming m_user_country_default_naming_method = NoteNaming.Unknown;
    public static bool m_subPlayers_panel_need_rebuild = true;
    public static System.Collections.Generic.List<GameObject> m_subPlayers_slot_gobjs = new System.Collections.Generic.List<GameObject>();
    public static bool m_add_subplayer_was_pressed = false;
    public static bool m_show_ProducktKey_popup = false;
    public static bool m_ProducktKey_has_expired = false;
    public static bool m_show_announcements = false;
    public static bool m_show_warning_when_changing_bpm_while_bg_track_is_used = true;
    static string m_env_folder = null;
    /// <summary>
    /// This lock object is shared by every SaveGameDataBinary call, so concurrent saves write the
    /// file one at a time.
    /// </summary>
    static System.Object m_write_to_file_lock = new System.Object();
    public static bool LoadGameDataBinary(JFileDataType content_type = JFileDataType.MasterGameDataSession)
    {
        string file_name;
        file_name = get_data_file_name(content_type);
        // A missing file returns false and leaves m_game_data as it was, which is a fresh
        // MasterGameData unless it was set earlier.
        if (File.Exists(file_name) == false)
        {
            JLogger.Instance.JDebug_Error("There is no saved data! Probably first time run", null, JLogger.WarningLevel.L3_Important);

            return false;
        }

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(file_name, FileMode.Open);
        MasterGameData f_game_data;
        f_game_data = (MasterGameData)bf.Deserialize(file);

        file.Close();
        // m_game_data is replaced only after deserialization succeeds, so an exception from
        // Deserialize propagates and leaves the previous data in place.
        m_game_data = f_game_data;

        JLogger.Instance.JDebug_Log("Game binary data loaded from disk", null, JLogger.WarningLevel.L7_Comment);

        return true;
    }
}
