using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Assets.Code;
using Newtonsoft.Json.Linq;
using Unity.Services.Analytics;
using UnityEngine.Rendering;
using static Assets.Code.LevelManager;

/// <summary>
/// This is the whole game data of the player. It is created from JSON which should be called "UserGameData_XXXXXX.json" where XXXXXX are the last 6 numbers of our platforms' PlayerId. The elements and class names should stay as they are because they are being transfered in JSON. In our JSON we keep each characters' speed stage count.
/// </summary>
[Serializable]
public class MasterGameData
{
    public int SessionsCounter = 0;

    /// <summary>
    /// This is the productKey which is encrypted using simple LONG to LONG ecnryption.
    /// </summary>
    public ulong ProductKey_Encrypted = 0;
    /// <summary>
    /// MinValue stands for no expiration time having been recorded.
    /// </summary>
    public DateTime ProductKey_expiration_time = DateTime.MinValue;

    public string midi_keyboard_name;
    public int num_of_midi_keyboard_keys;
    public bool add_tooltips_to_buttons;
    public int user_prefered_note_naming;
    public int user_settings_prefered_note_naming;
    public bool show_msgbox_after_clicking_map_level;
    public bool show_repeat_sign;

    /// <summary>
    /// -1 means no player id has been assigned yet.
    /// </summary>
    public long PlayerId = -1;

    public string ProductKey = "";
    public DateTime last_time_checked_is_productKey_valid = System.DateTime.MinValue;
    public DateTime last_time_made_sure_productKey_is_valid = System.DateTime.MinValue; // After X minutes we make sure yet again the key is correct.
    /// <summary>
    /// Defaults to 7 days between validity checks.
    /// </summary>
    public int ProductKey_CheckCycle_inDays = 7;
    public int current_product_id = 1;

    /// <summary>
    /// Last time we got announcements from the Http server. Dont want to fetch it too quick because its just server load for us and little benefit for the client.
    /// </summary>
    public DateTime last_time_fetched_announcements = new DateTime(2000, 1, 1);

    public JAudioSourceType selected_sound = JAudioSourceType.Piano1;

    /// <summary>
    /// This is the time when the game was didnstalled, if the game is reistalled its a new session again and the user needs to be given a new 24 hour(?) free access period...
    /// </summary>
    public DateTime time_application_was_first_run = DateTime.MaxValue;
    /// <summary>
    /// This is set when the object is created and is replaced by any deserialized value.
    /// </summary>
    public DateTime time_application_last_run = DateTime.UtcNow;

    public bool keyboard_manual_caliberation_is_needed = true;
    /// <summary>
    /// MIDI note number of the lowest C shown on the 3D keyboard. It defaults to 48.
    /// </summary>
    public int keyboard3D_midi_of_lowest_C = 48;
    public bool make_piano_sound_when_connected_to_midi = true;
    public MetronomeMode metronome_mode = MetronomeMode.EntireSong;
    public int metronome_number = 1;
    public bool create_basic_course = true; // This should be true by default, and it is set to true after the user clicks on a custom song
    public bool create_basic_F_course = true; // This should be true by default
    public float finger_number_tip_offset = 3;
    public bool when_using_replay_shortcut_dont_show_middle_C_dialog = true;
    public StripeMode stripes_mode = StripeMode.OnlyWhenWrongNote;
    public bool show_AUTO_sign_when_auto_play = true;
    public bool show_release_too_early_sign = true;
    public bool show_release_too_late_sign = true;

    public List<ProductDescription> product_descriptions = new List<ProductDescription>();

    /// <summary>
    /// Keyed by the file name taken from the download URL, so two URLs ending in the same name
    /// share one entry.
    /// </summary>
    public Dictionary<string, long> DownloadedAsset_MD5 = new Dictionary<string, long>();

    /// <summary>
    /// Add the fetched parmaeters from firebase here, so we can updaten local variables.
    /// </summary>
    public Dictionary<string, string> RemoteConfigurationParameters = new Dictionary<string, string>();
    public MasterGameData()
    {
    }
}
public class ProductDescription
{
    /// <summary>
    /// -1 means no product id was set.
    /// </summary>
    public int ProductId = -1;
    public string Title = "";
    public string Description = "";
    public ProductFreeMode IsFree = ProductFreeMode.FreeForEveryone;
    public string ProductImage = "";
    public int Version;
    public int NumOfLevels;
    public bool is_default_product = false;

    public ProductDescription(int product_id, int product_version, int num_of_levels, bool is_default_product, string product_name, string product_description, ProductFreeMode is_free, string product_image = null)
    {
        
        this.ProductId = product_id;
        this.Version = product_version;
        this.NumOfLevels = num_of_levels;
        this.Title = product_name;
        this.Description = product_description;
        this.IsFree = is_free;
        this.is_default_product = is_default_product;
        this.ProductImage = product_image;
    }

}

/// <summary>
/// Class to contain the data of a specific Product.
/// </summary>
[Serializable]
public class ProductGameData
{
    /// <summary>
    /// -1 means no product has been assigned.
    /// </summary>
    public int product_id = -1;

    /// <summary>
    /// This has to be true if we are using built-in products, but if we are using downloaded products it needs to check the versions.
    /// </summary>
    public bool is_built_in_product = false;

    public bool is_beginner_program = false;
    
    public List<SubPlayer> subPlayers;
    public int active_subPlayer;

    //---end of class params

    //---sample specific paramteres---

    /// <summary>
    /// On which courses we'll make a sound telling where's our hand should be when shooting, if we are holding the gun motionless and if we are releasing it...
    /// </summary>
    public int make_sound_hints_for_shoot_hold_and_release_till_levelIndex = 2;
    /// <summary>
    /// On which courses we'll make a target-fingers hint when shooting, when holding the gun motionless and when releasing it. This is on a higher levelIndex because this more adavancef tranining practice...
    /// </summary>
    public int make_visual_hints_for_shoot_hold_and_release_till_levelIndex = 10;
    /// <summary>
    /// Shows the destroyed-banner for how long the user needs to reposition its finger until (hands down and up)
    /// </summary>
    public int show_destroyed_banner_till_levelIndex = 2;
    public int make_explosion_sound_on_target_hit_till_levelIndex = 5;

    //---single-note sample---
    public bool do_terrain = true;
    public bool do_wheels = true;
    public bool do_car = true;
    public bool do_road = true;
    public bool do_missiles = true;
    public bool do_explosions = true;

    //---end of class-specific paramteres---

    /// <summary>
    /// This is here for future uses, for example when the product would had a boss-level, that needs to be finished in order to unlock the higher products. We dont want to define which was the highest course its present our even avaliable at this software version...
    /// </summary>
    public int highest_levelIndex_finished_memory = -1;

    public bool first_subPlayer_wasnt_selected_yet = true;
}

/// <summary>
/// The player can hold several sub-players using the same sound produc and have their diffenret highest_unlocked_course...
/// </summary>
public class SubPlayer
{
    /// <summary>
    /// This is set to true, after the player beat the training phase, since he got to fight the boos in the highest unlocked level - but he faild and didnt finished it.
    /// </summary>
    public bool passed_training_in_highest_unlocked_level = false;
    public int current_played_levelIndex = 0;
    /// <summary>
    /// -1 means no index has been assigned.
    /// </summary>
    public int sub_player_index = -1;
    public int active_character_index = -1;


    /// <summary>
    /// -1 means no level has been finished yet.
    /// </summary>
    public int highest_levelIndex_finished = -1;
    public int last_used_courseId = -1;
    
    /// <summary>
    /// The 200 is only an initial capacity and does not limit how many levels can be stored.
    /// </summary>
    public Dictionary<int, int> levelId_starCount_dic = new Dictionary<int, int>(200);
    public Dictionary<int, int> levelId_score_dic = new Dictionary<int, int>(200);

    /// <summary>
    /// Dictionary<levelID, Dictionary<speed_indeex, completion_count> > 
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> levelId_speed_completion_count = new Dictionary<int, Dictionary<int, int>>(200);

    /// <summary>
    /// -1 means no preset has been used yet.
    /// </summary>
    public int m_last_OneFloor_presetIndex_used = -1;
    public int m_last_TwoFloors_presetIndex_used = -1;

    public List<int> last_characters_used = new List<int>(6);
}
