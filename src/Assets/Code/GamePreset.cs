/*
 * Keeps a fixed table of camera, piano, view and field-of-view settings, each marked for either
 * two-floor or one-floor levels, and chooses which entry a level uses. The static cursor
 * m_last_presetIndex_used holds the index chosen last. get_next_preset walks forward from the
 * cursor, wrapping around, to the next entry of the wanted floor kind. It stores that index in the
 * cursor and in the sub-player's per-kind field, then saves the session data. get_last_used_preset
 * restores from that per-kind field, and do_we_need_to_change_preset compares the cursor's entry
 * with a level's floor kind.
 */
using UnityEngine;

namespace Assets.Code
{
    public class GamePreset
    {
        public bool is_for_two_floors;
        public Vector3 camera = Vector3.zero;
        public Vector3 piano = Vector3.zero;
        public Vector3 view = Vector3.zero;
        /// <summary>
        /// Only x is used: the constructor stores the field of view there, and y and z stay zero.
        /// </summary>
        public Vector3 zoom = Vector3.zero;
        /// <summary>
        /// Entries 0 to 7 are two-floor and entries 8 to 12 are one-floor. Their order is the order
        /// in which get_next_preset cycles through each kind, so reordering or inserting entries
        /// changes which preset comes next and shifts the indices already saved in player data.
        /// </summary>
        public static GamePreset[] Presets = new GamePreset[]
        {
            new GamePreset(
            is_for_two_floors : true, 
            camera_x : 60,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -3.43f,
            piano_y : 2,
            piano_z : -70.52f,
            view_x : 0,
            view_y : 0,
            view_z : 1,
            fov : 96.56f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 60,
            camera_y : 0.6f,
            camera_z : -94.51f,
            piano_x : -4.2f,
            piano_y : 2,
            piano_z : -90.52f,
            view_x : 0,
            view_y : 0,
            view_z : 1,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 60,
            camera_y : 3.72f,
            camera_z : -94.51f,
            piano_x : -4.2f,
            piano_y : 2,
            piano_z : -90.52f,
            view_x : 0,
            view_y : 0,
            view_z : 1,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 60,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -2.28f,
            piano_y : 2,
            piano_z : -68.85f,
            view_x : 20.26f,
            view_y : 0,
            view_z : 0,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 103.2f,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -1.52f,
            piano_y : 2,
            piano_z : -68.72f,
            view_x : 20.26f,
            view_y : 0,
            view_z : 0,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 103.2f,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : 0.0231f,
            piano_y : 2,
            piano_z : -66.8f,
            view_x : 20.26f,
            view_y : 0,
            view_z : 0,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 30,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -2.28f,
            piano_y : 2,
            piano_z : -68.85f,
            view_x : 20.26f,
            view_y : 0,
            view_z : 0,
            fov : 76.1f),

            new GamePreset(
            is_for_two_floors : true,
            camera_x : 137.3f,
            camera_y : 6,
            camera_z : -112.5872f,
            piano_x : 1.1487f,
            piano_y : 6.2564f,
            piano_z : -108.0821f,
            view_x : 85.33334f,
            view_y : 15f,
            view_z : 0f,
            fov : 39.487f),


            new GamePreset(
            is_for_two_floors : false,
            camera_x : 103.2f,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : 3.3f,
            piano_y : 2,
            piano_z : -66.8f,
            view_x : 72,
            view_y : 15,
            view_z : 0,
            fov : 30),

            new GamePreset(
            is_for_two_floors : false,
            camera_x : 103.2f,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -3.62f,
            piano_y : 2,
            piano_z : -69.37f,
            view_x : 8.72f,
            view_y : 0f,
            view_z : 1f,
            fov : 88f),

            new GamePreset(
            is_for_two_floors : false,
            camera_x : 103.2f,
            camera_y : 0.6f,
            camera_z : -73.1f,
            piano_x : -2.08f,
            piano_y : 2,
            piano_z : -70.65f,
            view_x : 0f,
            view_y : 0f,
            view_z : 1f,
            fov : 104.872f),

            new GamePreset(
            is_for_two_floors : false,
            camera_x : 30,
            camera_y : 3.51f,
            camera_z : -73.1f,
            piano_x : -2.954f,
            piano_y : 2,
            piano_z : -69.7487f,
            view_x : 0,
            view_y : 0,
            view_z : 1f,
            fov : 80f),

            new GamePreset(
            is_for_two_floors : false,
            camera_x : 30,
            camera_y : 3.51f,
            camera_z : -73.1f,
            piano_x : -2.954f,
            piano_y : 2,
            piano_z : -69.7487f,
            view_x : 1,
            view_y : 0,
            view_z : 1f,
            fov : 50
            ),
    
        };

        /// <summary>
        /// Has four entries, indexed by preset index; get_preset_color returns black for any index
        /// of 4 or more.
        /// </summary>
        public static Color[] PresetColors = new Color[]
            {
                new Color(145f/255, 1, 1),
                new Color(45f/255, 175f/255, 85f/255),
                new Color(125f/255, 100f/255, 220f/255),
                new Color(1, 100f/255, 150f/255)
            };

        /// <summary>
        /// -1 means no preset has been chosen in this run. In that case do_we_need_to_change_preset
        /// answers true and the next-preset search starts at index 0.
        /// </summary>
        static int m_last_presetIndex_used = -1;



        /// <summary>
        /// Packs the loose numbers into vectors; the field of view goes into zoom.x.
        /// </summary>
        public GamePreset(bool is_for_two_floors, float camera_x, float camera_y, float camera_z, float piano_x, float piano_y, float piano_z, float view_x, float view_y, float view_z, float fov)
        {
            camera = new Vector3(camera_x, camera_y, camera_z);
            piano = new Vector3(piano_x, piano_y, piano_z);
            view = new Vector3(view_x, view_y, view_z);
            zoom.x = fov;
            this.is_for_two_floors = is_for_two_floors;
        }

        /// <summary>
        /// Leaves every vector at zero and is_for_two_floors false.
        /// </summary>
        public GamePreset()
        {
           
        }

        /// <summary>
        /// Visits each entry exactly once, starting one past the cursor and wrapping at the end.
        /// Example: cursor 7 and a two-floor request start at 8. Entries 8 to 12 are one-floor, so
        /// the search wraps and returns 0. Because the cursor's own entry is visited last, the
        /// result equals the cursor only when no other entry of that kind exists; -1 means no entry
        /// of that kind exists.
        /// </summary>
        static int get_next_preset_index_to_use(bool is_two_floor_level)
        {
            int iPreset = m_last_presetIndex_used + 1;
            if (iPreset >= Presets.Length) iPreset = 0;

            for(int i=0; i<Presets.Length; i++)
            {
                GamePreset p = Presets[iPreset];

                if(p != null && p.is_for_two_floors == is_two_floor_level)
                {
                    return iPreset;
                }

                iPreset++;
                if (iPreset >= Presets.Length) iPreset = 0;
            }

            return -1;
        }

        public static int get_current_preset_index()
        {
            return m_last_presetIndex_used;
        }

        public static int get_next_preset(out GamePreset game_preset, bool is_two_floor_level)
        {
            game_preset = null;
            int iPreset = get_next_preset_index_to_use(is_two_floor_level);
            // If no match exists, or the only match is the current preset, the method returns -1
            // with game_preset null and leaves the cursor and the saved data unchanged.
            if (iPreset < 0 || iPreset == m_last_presetIndex_used) return -1;

            m_last_presetIndex_used = iPreset;
            game_preset = Presets[iPreset];

            // Remembers the choice per floor kind so get_last_used_preset can restore it for the
            // next level of the same kind.
            if (game_preset.is_for_two_floors)
            {
                GameDataManager.GetSubPlayer().m_last_TwoFloors_presetIndex_used = iPreset;
            }
            else
            {
                GameDataManager.GetSubPlayer().m_last_OneFloor_presetIndex_used = iPreset;
            }

            // Persists the choice right away, on every successful pick.
            GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);

            return iPreset;
        }

        public static Color get_preset_color(int preset_index)
        {
            if (preset_index >= PresetColors.Length) return Color.black;
            return PresetColors[preset_index];
        }

        internal static bool do_we_need_to_change_preset(bool two_floors_level)
        {
            // Nothing has been chosen yet, so a preset must be picked.
            if (m_last_presetIndex_used < 0) return true;
            // A change is needed only when the current entry's floor kind differs from the
            // level's.
            return !(Presets[m_last_presetIndex_used].is_for_two_floors == two_floors_level);
        }

        /// <summary>
        /// Restores the preset last saved for this floor kind, makes it current and returns its
        /// index. It does not save data except through the get_next_preset fallback.
        /// </summary>
        internal static int get_last_used_preset(bool two_floors_level, out GamePreset preset)
        {
            int preset_index;
            if (two_floors_level)
            {
                preset_index = GameDataManager.GetSubPlayer().m_last_TwoFloors_presetIndex_used;
            }
            else
            {
                preset_index = GameDataManager.GetSubPlayer().m_last_OneFloor_presetIndex_used;
            }

            // A negative saved index means none was stored, so a fresh one is picked and saved. An
            // index past the table end falls back to the first entry of the wanted kind without
            // moving the cursor or saving.
            if (preset_index < 0) return get_next_preset(out preset, two_floors_level);
            else if (preset_index >= Presets.Length) return get_first_preset(two_floors_level, out preset);

            preset = Presets[preset_index];
            // Moves the cursor here so a later get_next_preset continues from the restored preset.
            m_last_presetIndex_used = preset_index;

            return preset_index;
        }

        /// <summary>
        /// Scans from index 0 for the first entry of the wanted kind. If none exists it returns
        /// entry 0 regardless of its kind. It changes neither the cursor nor the saved data.
        /// </summary>
        static int get_first_preset(bool two_floors_level, out GamePreset preset)
        {
            preset = null;
            for(int i = 0; i < Presets.Length; i++)
            {
                if (Presets[i].is_for_two_floors == two_floors_level)
                {
                    preset = Presets[i];
                    return i;
                }
            }

            preset = Presets[0];
            return 0;
        }
    }
}
