/*
 * Supplies static helpers for a Unity game: pooling and timed return of GameObjects, lookup of
 * children by name, reading and writing text, color, alpha, sprite and layout on UI and scene
 * objects, coroutine animations, web requests, value conversions and a product-key checksum.
 * Shared state is limited to the cached resource instances, the named queues inside JGobjPool and
 * a time-sorted list of objects waiting to go back to caller-owned queues, which only drains when
 * Check_GameObjects_ready_to_return_to_pools is called. Each animate_ method packs its data into a
 * tuple and hands it to coroutine_interpolate, which calls a frame-step function every frame with
 * progress falling from 1 to 0 and then once with 0. The get_request overloads first build a query
 * string and then delegate to the single-URL overload that sends the request. IEnumerator methods
 * do no work until they are run as coroutines, either started or yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Code;

public static class JUtilities
{
    /// <summary>
    /// Caches one instantiated object per resource name for get_resource_instance; entries are
    /// never removed, so every later request for the same name gets the same instance back.
    /// </summary>
    static Dictionary<string, GameObject> m_resources_instances = new Dictionary<string, GameObject>();
    public static string m_master_code = "MASTER_CODE_PLACEHOLDER";
    public static int m_client_version = GameDataManager.APP_VERSION;
    /// <summary>
    /// Vertices of an axis-aligned unit cube spanning 0 to 1 on each axis, so one corner sits at
    /// the origin rather than the center. There are four vertices per face, in face order, and
    /// corners are repeated rather than shared, so each of the six faces owns its corners and can
    /// carry its own UVs.
    /// </summary>
    public static Vector3[] m_unit_box_vertices = new Vector3[] {
         new Vector3(1, 0, 0),
         new Vector3(1, 1, 0),
         new Vector3(1, 1, 1),
         new Vector3(1, 0, 1),

         new Vector3(1, 0, 1),
         new Vector3(1, 1, 1),
         new Vector3(0, 1, 1),
         new Vector3(0, 0, 1),

         new Vector3(0, 0, 1),
         new Vector3(0, 1, 1),
         new Vector3(0, 1, 0),
         new Vector3(0, 0, 0),

         new Vector3(0, 0, 0),
         new Vector3(1, 0, 0),
         new Vector3(1, 0, 1),
         new Vector3(0, 0, 1),

         new Vector3(0, 1, 0),
         new Vector3(0, 1, 1),
         new Vector3(1, 1, 1),
         new Vector3(1, 1, 0),

         new Vector3(0, 0, 0),
         new Vector3(0, 1, 0),
         new Vector3(1, 1, 0),
         new Vector3(1, 0, 0),
    };

    /// <summary>
    /// One UV per vertex above, in the same order; every face maps its four corners to (0,0),
    /// (0,1), (1,1), (1,0), so each face shows the whole texture.
    /// </summary>
    public static Vector2[] m_unit_box_uv = new Vector2[] {
         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0),

         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0),

         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0),

         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0),

         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0),

         new Vector2(0, 0),
         new Vector2(0, 1),
         new Vector2(1, 1),
         new Vector2(1, 0)
    };

    /// <summary>
    /// Two triangles per face, each block of six indices pointing into one group of four vertices:
    /// for face k the indices are 4k, 4k+1, 4k+2 and 4k+2, 4k+3, 4k, which splits the quad along
    /// its 4k to 4k+2 diagonal.
    /// </summary>
    public static int[] m_box_triangles = new int[] {
        // Top
         0, 1, 2,
         2, 3, 0,

        // Bottom
         4, 5, 6,
         6, 7, 4,

        // Left
         8, 9, 10,
         10, 11, 8,

        // Right
         12, 13, 14,
         14, 15, 12,

        // Front
         16, 17, 18,
         18, 19, 16,

        // Back
         20, 21, 22,
         22, 23, 20,
    };



    /// <summary>
    /// Objects waiting to be handed back to a queue, keyed by their UTC due time. The sorted order
    /// lets Check_GameObjects_ready_to_return_to_pools stop at the first entry still in the future,
    /// and because keys must be unique, equal due times are spread apart by get_uniqueue_datetime.
    /// </summary>
    static SortedDictionary<DateTime, ReturnGameObjectToPool> m_queue_of_gameobjects_to_return_to_pools = new SortedDictionary<DateTime, ReturnGameObjectToPool>();
    /// <summary>
    /// One pending return: which object, which queue receives it, and when it becomes due.
    /// </summary>
    public class ReturnGameObjectToPool
    {
        public DateTime UTC_time_to_return;
        public Queue<GameObject> queue;
        public GameObject gobj;

        public ReturnGameObjectToPool(GameObject gobj, Queue<GameObject> queue, double seconds_till_returning)
        {
            // The due time is fixed at construction from the current UTC clock; zero or negative
            // seconds give a time that is already due at the next check.
            UTC_time_to_return = DateTime.UtcNow + TimeSpan.FromSeconds(seconds_till_returning);
            this.queue = queue;
            this.gobj = gobj;
        }
    } // class


    #region A few types of object pools

    // GameObject queues pool

    public static class JGobjPool
    {
        /// <summary>
        /// One queue of inactive objects per pool name, created on first return; these queues are
        /// private to JGobjPool and separate from the caller-owned queues used by the timed return
        /// further down.
        /// </summary>
        static Dictionary<string, Queue<GameObject>> m_gobj_pools = new Dictionary<string, Queue<GameObject>>();

        /// <summary>
        /// Returns every object in the list to the named pool and then empties the list, so the
        /// caller's list no longer references pooled objects; null entries are skipped.
        /// </summary>
        public static void return_gobj_to_pool(List<GameObject> gobj_list, string queue_name)
        {
            if (gobj_list == null)
                return;

            Queue<GameObject> gobj_queue;
            if (!m_gobj_pools.TryGetValue(queue_name, out gobj_queue))
            {
                gobj_queue = new Queue<GameObject>();
                m_gobj_pools.Add(queue_name, gobj_queue);
            }

            foreach (GameObject gobj in gobj_list)
                return_gobj_to_pool(gobj, gobj_queue);

            gobj_list.Clear();
        }

        /// <summary>
        /// Deactivates the object as it is queued. There is no duplicate check, so returning the
        /// same object twice queues it twice and it can later be handed out twice.
        /// </summary>
        static void return_gobj_to_pool(GameObject gobj, Queue<GameObject> gobj_pool)
        {
            if (gobj == null)
                return;

            if (gobj_pool == null)
                return;

            gobj_pool.Enqueue(gobj);
            gobj.SetActive(false);
        }

        /// <summary>
        /// Creates the named queue before anything else, so even a null gobj leaves an empty queue
        /// under that name.
        /// </summary>
        public static void return_gobj_to_pool(GameObject gobj, string queue_name)
        {
            Queue<GameObject> gobj_queue;
            if (!m_gobj_pools.TryGetValue(queue_name, out gobj_queue))
            {
                gobj_queue = new Queue<GameObject>();
                m_gobj_pools.Add(queue_name, gobj_queue);
            }

            return_gobj_to_pool(gobj, gobj_queue);
        }

        /// <summary>
        /// Reuses the oldest pooled object when the named queue exists and is not empty,
        /// reactivating it; otherwise it instantiates a fresh copy of the prefab, which only joins
        /// the pool once it is returned. The prefab is used only on that fallback path, so a queue
        /// name shared by different prefabs yields whichever object was pooled.
        /// </summary>
        public static GameObject get_gobj_from_pool(GameObject prefab, string queue_name)
        {
            Queue<GameObject> gobj_queue;
            if (!m_gobj_pools.TryGetValue(queue_name, out gobj_queue) || gobj_queue.Count == 0)
                return GameObject.Instantiate(prefab) as GameObject;

            GameObject gobj = gobj_queue.Dequeue();
            gobj.SetActive(true);

            return gobj;
        }
    } // class

    #endregion A few types of object pools

    /// <summary>
    /// Certificate handler for UnityWebRequest: accepts a server certificate only when it parses
    /// and X509Chain.Build succeeds with the chain's default policy; empty data or a parse failure
    /// returns false.
    /// </summary>
    public class ForceAcceptAll : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0)
                return false;

            try
            {
                using (var certificate = new X509Certificate2(certificateData))
                using (var chain = new X509Chain())
                {
                    return chain.Build(certificate);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    } // class

    #region Info

    public static void write_platform_name_to_console()
    {
        string platform = get_platform_name();
        JLogger.Instance.JDebug_Log("Platform", JLogger.WarningLevel.L7_Comment, platform);
    }

    /// <summary>
    /// A substring test on the platform string, so any name containing ANDROID matches.
    /// </summary>
    public static bool is_android_platform()
    {
        string platform = JUtilities.get_platform_name();
        if (platform.IndexOf("ANDROID") >= 0)
            return true;

        return false;
    }

    /// <summary>
    /// Matches ANDROID or IOS anywhere in the platform string.
    /// </summary>
    public static bool is_mobile_platform()
    {
        string platform = JUtilities.get_platform_name();
        if (platform.IndexOf("ANDROID") >= 0 || platform.IndexOf("IOS") >= 0)
            return true;

        return false;
    }

    /// <summary>
    /// Builds a comma-terminated list of names and then drops the final comma. The builder only
    /// receives one fixed name here, so the result is always UNITY_STANDALONE_WIN and the Android
    /// and mobile checks above return false.
    /// </summary>
    public static string get_platform_name()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("UNITY_STANDALONE_WIN,");
        if (sb.Length > 0)
            sb.Length--;

        return sb.ToString();
    }

    /// <summary>
    /// Counts running processes whose name equals the entry assembly's file name without extension,
    /// falling back to default_app_name when there is no entry assembly. The current process is
    /// counted too when its name matches, so a lone instance returns 1.
    /// </summary>
    public static int get_number_of_application_instances_currently_running(string default_app_name)
    {
        string exePath = default_app_name;

        Assembly exeAssembly = Assembly.GetEntryAssembly();
        if (exeAssembly != null)
            exePath = exeAssembly.Location;

        var applicationName = Path.GetFileNameWithoutExtension(exePath);
        int num_of_instances = System.Diagnostics.Process.GetProcessesByName(applicationName).Count();

        Debug.Log($"instance {applicationName} is running {num_of_instances} times");

        return num_of_instances;
    }

    /// <summary>
    /// Replaces each character that the OS forbids in file names with an underscore, e.g. a:b?c on
    /// Windows becomes a_b_c; the set comes from Path.GetInvalidFileNameChars, so it differs by
    /// platform.
    /// </summary>
    public static string make_string_a_valid_file_name(string str)
    {
        var invalids = System.IO.Path.GetInvalidFileNameChars();
        StringBuilder sb = new StringBuilder(str);
        foreach (char c in invalids)
            sb.Replace(c, '_');

        return sb.ToString();
    }

    /// <summary>
    /// Same replacement using Path.GetInvalidPathChars, a set that does not contain the directory
    /// separators, so slashes in a nested path survive.
    /// </summary>
    public static string make_string_a_valid_folder_name(string str)
    {
        var invalids = System.IO.Path.GetInvalidPathChars();
        StringBuilder sb = new StringBuilder(str);
        foreach (char c in invalids)
            sb.Replace(c, '_');

        return sb.ToString();
    }

    /// <summary>
    /// Cuts strings longer than maxLength and appends three dots, so the result can be up to
    /// maxLength plus 3 characters: (abcdef, 3) gives abc.... Null or empty input gives an empty
    /// string, and a negative maxLength makes Substring throw.
    /// </summary>
    public static string TruncateString(string str, int maxLength)
    {
        if (string.IsNullOrEmpty(str))
            return "";

        if (str.Length > maxLength)
            return str.Substring(0, maxLength) + "...";
        else
            return str;
    }

    /// <summary>
    /// Waits delay seconds of scaled game time via WaitForSeconds and then passes parameter to
    /// callback; it must be started from a MonoBehaviour, and if that behaviour stops before the
    /// delay ends the callback never runs.
    /// </summary>
    public static IEnumerator DelayedCall(float delay, Action<object> callback, object parameter)
    {
        yield return new WaitForSeconds(delay);
        callback(parameter);
    }

    /// <summary>
    /// Maps each character to a number after upper-casing. Digits 0 to 9 keep their value and every
    /// other character gets its code minus 'A' plus 10, so A is 10, Z is 35 and a dash becomes -10.
    /// The result has one entry per input character, and null input throws.
    /// </summary>
    public static int[] convert_productKeyStr_to_numbers(string ProductKey)
    {
        ProductKey = ProductKey.ToUpper();
        int[] productKey_numbers = new int[ProductKey.Length];

        // all letters are turned to a capital, and all digits are kept.
        // a=>10, b=>11, c=>12, ... z=>35
        for (int i = 0; i < ProductKey.Length; i++)
        {
            char c = ProductKey[i];
            if (Char.IsDigit(c))
                productKey_numbers[i] = c - '0'; // this is a neet way to turn '5' to 5, etc ...
            else
                productKey_numbers[i] = c - 'A' + 10;
        }

        return productKey_numbers;
    }

    /// <summary>
    /// Validates the check values at positions productKey_body_size up to 24. For each i, the
    /// numbers before position productKey_body_size + i (the body plus earlier check values) are
    /// summed and multiplied, then mixed and reduced mod 36, and the result must equal the number
    /// at that position. product_numbers needs at least 25 entries; a body size of 25 or more
    /// checks nothing and returns true.
    /// </summary>
    public static bool check_ProductKey_numbers(int[] product_numbers, int productKey_body_size)
    {
        int size = 25 - productKey_body_size;
        for (int i = 0; i < size; i++)
        {
            // A fresh sum and product for each check position; a zero anywhere in the prefix keeps
            // the product at 0.
            ulong sum_so_far = 0;
            ulong mult_so_far = 1;
            for (int j = 0; j < productKey_body_size + i; j++)
            {
                ulong number = (ulong)product_numbers[j];
                sum_so_far += number;
                mult_so_far *= number;
            }

            // result needs to be between 1 and 35
            int check = 0;

            // take all the numbers in the string. sum them up
            ulong xor = sum_so_far + 71UL; // 71 is just a number I made up, nothing special
            // Example with body size 24 and all entries 1: the sum 24 plus 71 is 95, the product 1
            // times 7 is 7, 95 xor 7 is 88, and 88 mod 36 is 16, so position 24 must hold 16, the
            // letter G.
            xor ^= mult_so_far * 7; // this xor changes all values

            ulong reminder = xor % 36; // mod 36 - id is between 0 and 36 (36 numbers + digits).
            check = (int)reminder;
            // Remaps 0 to 35 and 24 to 10, so a check value is never 0 or 24, while 10 and 35 each
            // have two sources.
            if (check == 0)
                check = 35;

            if (check == 24)
                check = 10;

            // this result is written in the ending of the string
            // if you want the client to know if the product key is the right one
            // i.e. the text file works fine with your .exe
            if (check != product_numbers[productKey_body_size + i])
                return false;
        }

        return true;
    }


    /// <summary>
    /// Folds the 16-byte MD5 of the string into 64 bits: bytes 0 to 7 and bytes 8 to 15 are each
    /// read as little-endian unsigned integers and XORed together. Null or empty input makes the
    /// helper return null, indexing that throws, and the catch turns it into 0, so 0 also stands
    /// for failure.
    /// </summary>
    public static ulong create_string_md5_checksum(string str)
    {
        try
        {
            byte[] small = create_string_md5_checksum_16bytes(str);

            ulong id1 = 0;
            ulong id2 = 0;
            ulong exp = 1;

            for (int i = 0; i < 8; i++)
            {
                id1 += (ulong)small[i] * exp;
                exp *= 256;
            }

            exp = 1;

            for (int i = 8; i < 16; i++)
            {
                id2 += (ulong)small[i] * exp;
                exp *= 256;
            }

            return id1 ^ id2;
        }
        catch (Exception)
        {
        }

        // error !!!
        return 0;
    }

    /// <summary>
    /// Hashes one byte per character by keeping only the low 8 bits of each char, so text outside
    /// the 0 to 255 range is not hashed in its UTF-16 or UTF-8 form; the MD5 instance is disposed
    /// after the single hash.
    /// </summary>
    private static byte[] create_string_md5_checksum_16bytes(string str)
    {
        if (string.IsNullOrEmpty(str))
            return null;

        byte[] bytes = new byte[str.Length];
        int i = 0;
        foreach (char c in str)
        {
            byte b = (byte)c;
            bytes[i] = b;
            ++i;
        }

        using (var md5 = MD5.Create())
        {
            return md5.ComputeHash(bytes);
        }
    }
    #endregion Info

    #region Popup
    /// <summary>
    /// Falls back to the Popup_Msg1 resource when no name is given, then activates the single
    /// cached instance from get_resource_instance; a missing resource ends quietly after the error
    /// that helper logs.
    /// </summary>
    static public void show_popup(string resource_name, string subject, string content, Action ok_func, Action cancel_func)
    {
        if (string.IsNullOrEmpty(resource_name))
        {
            resource_name = "Popup_Msg1";
        }

        GameObject gobj_popup = get_resource_instance(resource_name);
        if (gobj_popup == null)
            return;

        gobj_popup.SetActive(true);
    }

    /// <summary>
    /// Loads the prefab from a Resources folder and instantiates it only on the first call per
    /// name, caching the instance. Failures log an error, return null and cache nothing, so the
    /// next call tries again.
    /// </summary>
    static public GameObject get_resource_instance(string resource_name)
    {
        GameObject gobj_popup;
        if (m_resources_instances.TryGetValue(resource_name, out gobj_popup))
            return gobj_popup;

        // First time we are loading this resource
        GameObject gobj = Resources.Load<GameObject>(resource_name);
        if (gobj == null)
        {
            JLogger.Instance.JDebug_Error("didnt find resource " + resource_name);
            return null;
        }

        gobj_popup = GameObject.Instantiate(gobj);
        if (gobj_popup == null)
        {
            JLogger.Instance.JDebug_Error("failed to instatiate resource " + resource_name);
            return null;
        }

        m_resources_instances.Add(resource_name, gobj_popup);
        return gobj_popup;
    }
    #endregion Popup

    #region return gobj after time has passed
    /// <summary>
    /// Starting at time, steps forward one tick at a time until the key is not in dic, e.g. three
    /// returns due at T get T, T plus 1 tick and T plus 2 ticks. After 1000 taken keys it logs and
    /// returns a key that is still taken, whose Add then throws and is caught by the caller.
    /// </summary>
    static DateTime get_uniqueue_datetime(DateTime time, SortedDictionary<DateTime, ReturnGameObjectToPool> dic)
    {
        const int TICKS_TO_ADD = 1;
        for (int i = 0; i < 1000; i++)
        {
            var exists = dic.ContainsKey(time);
            if (!exists)
                return time;

            time = time.AddTicks(TICKS_TO_ADD);
        }

        JLogger.Instance.JDebug_Error("Failed to find unique DateTime key !!!");
        return time;
    }

    /// <summary>
    /// Schedules gobj to be deactivated and pushed onto queue once seconds_to_expire have passed.
    /// The object is not touched until Check_GameObjects_ready_to_return_to_pools runs at or after
    /// that time, and failures are logged rather than thrown.
    /// </summary>
    static public void Set_GameObject_Auto_expiration(GameObject gobj, Queue<GameObject> queue, double seconds_to_expire)
    {
        try
        {
            ReturnGameObjectToPool itm = new ReturnGameObjectToPool(gobj, queue, seconds_to_expire);

            DateTime key = get_uniqueue_datetime(itm.UTC_time_to_return, m_queue_of_gameobjects_to_return_to_pools);
            m_queue_of_gameobjects_to_return_to_pools.Add(key, itm);
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("Set_GameObject_Auto_expiration() Failed to add key. ex=" + ex);
        }
    } // ()


    /// <summary>
    /// Walks the pending entries in ascending due time, deactivating and enqueuing each one that is
    /// due and stopping at the first later one. Keys are collected and removed only after the loop
    /// because a SortedDictionary cannot be modified while it is being enumerated. A null queue
    /// still deactivates the object and drops its entry.
    /// </summary>
    static public void Check_GameObjects_ready_to_return_to_pools()
    {
        try
        {
            var count = m_queue_of_gameobjects_to_return_to_pools.Count;
            if (count == 0)
                return;

            DateTime utcNow = DateTime.UtcNow;

            List<DateTime> keys_to_remove = null;
            foreach (KeyValuePair<DateTime, ReturnGameObjectToPool> time_holder in m_queue_of_gameobjects_to_return_to_pools) 
            { 
                // Because entries are sorted, every later entry is also in the future, so the scan
                // ends here after removing what it has already handled.
                if (time_holder.Key > utcNow)
                {
                    removed_expired(keys_to_remove);
                    return; 
                }

                if (keys_to_remove == null)
                    keys_to_remove = new List<DateTime>();

                keys_to_remove.Add(time_holder.Key);

                var holder = time_holder.Value;
                // A destroyed or null gobj is skipped, and its entry is still removed with the rest.
                if (holder.gobj == null)
                    continue;

                holder.gobj.SetActive(false);

                if (holder.queue != null)
                    holder.queue.Enqueue(holder.gobj);
            }

            removed_expired(keys_to_remove);
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("Check_GameObjects_ready_to_return_to_pools() Failed. ex=" + ex);
        }
    } // ()

    /// <summary>
    /// Null means nothing was due, so there is nothing to remove.
    /// </summary>
    static void removed_expired(List<DateTime> keys_to_remove)
    {
        if (keys_to_remove == null)
            return;

        foreach (DateTime key in keys_to_remove)
            m_queue_of_gameobjects_to_return_to_pools.Remove(key);
    }
    #endregion


    #region gameobject set/get functions

    /// <summary>
    /// Activates every object named exactly name and deactivates the others, touching only those
    /// still active so inactive ones get no redundant call. Several objects with the same name are
    /// all activated, and the list must not hold null entries.
    /// </summary>
    static public bool SetActive(List<GameObject> game_objects, string name)
    {
        // return gameobjects with this name. set all others to be deactive

        bool success = false; // true if found at least one.

        // return all gobj with this name
        foreach (GameObject gobj in game_objects)
        {
            if (gobj.name == name)
            {
                gobj.SetActive(true);
                success = true; // found at least one.
            }
            else if (gobj.activeSelf)
            {
                gobj.SetActive(false);
            }
        }

        return success;
    } // ()

    /// <summary>
    /// Returns the first non-null prefab whose name matches exactly, either as is or as a new
    /// instance placed at the world origin with no rotation. A null name returns null without
    /// logging; no match logs and returns null.
    /// </summary>
    static public GameObject get_GameObject(List<GameObject> prefabs, string name, bool instantiate = true)
    {
        if (name == null)
            return null;

        // return all gobj with this name
        foreach (GameObject gobj in prefabs)
        {
            if (gobj == null)
                continue;

            if (gobj.name != name)
                continue;

            if (!instantiate)
                return gobj;

            return GameObject.Instantiate(gobj, Vector3.zero, Quaternion.identity);
        }

        Debug.Log("Failed to find prefab " + name);

        return null;
    } // ()


    /// <summary>
    /// Transform.Find looks only at direct children unless son_name is a slash-separated path, and
    /// gobj must not be null.
    /// </summary>
    static public GameObject GameObject_get_son(GameObject gobj, string son_name)
    {
        Transform transform = gobj.transform.Find(son_name);
        if (transform == null)
            return null;

        return transform.gameObject;
    } // ()

    /// <summary>
    /// Searches the whole hierarchy, inactive objects included, and parent itself as well, because
    /// GetComponentsInChildren includes the object it is called on. The first exact name match in
    /// that array wins, so parent is returned when its own name matches.
    /// </summary>
    static public GameObject GameObject_get_son_recursive(GameObject parent, string son_name)
    {
        var children = parent.GetComponentsInChildren<Transform>(true); // get inactive as well.
        if (children == null || children.Length == 0)
        {
            JLogger.Instance.JDebug_Error("parent " + parent.name + " has no children");
            return null;
        }

        for (int i = 0; i < children.Length; i++)
        {
            GameObject gobj = children[i].gameObject;
            if (gobj == null)
                continue;

            if (gobj.name == son_name)
            {
                return gobj;
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as above, but it keeps every exact match and returns an empty list when none
    /// match.
    /// </summary>
    static public List<GameObject> GameObject_get_multiple_sons_recursive(GameObject parent, string son_name)
    {
        var children = parent.GetComponentsInChildren<Transform>(true); // get inactive as well.
        if (children == null || children.Length == 0)
        {
            JLogger.Instance.JDebug_Error("parent " + parent.name + " has no children");
            return null;
        }

        List<GameObject> ret_list = new List<GameObject>();

        for (int i = 0; i < children.Length; i++)
        {
            GameObject gobj = children[i].gameObject;
            if (gobj == null)
                continue;

            if (gobj.name == son_name)
                ret_list.Add(gobj);
        }

        return ret_list;
    }

    static public void activate_and_deactivate_gobj(GameObject parent, string gobj_name)
    {
        GameObject gobj = GameObject_get_son_recursive(parent, gobj_name);
        if (gobj == null)
        {
            JLogger.Instance.JDebug_Error("Failed to find " + gobj_name + " gobj. looking under parent=" + parent?.name);
            return;
        }

        // Good and right way to add a script and have it call awake and start
        gobj.SetActive(true);
        // Switching it straight off again leaves the object inactive whatever its earlier state,
        // so the call is useful only for what the activation itself runs.
        gobj.SetActive(false);
    } // ()

    /// <summary>
    /// Direct children only, via GameObject_get_son; returns false for a null gobj or a missing
    /// child, without logging.
    /// </summary>
    static public bool setActive_GameObject_son(GameObject gobj, string son_name, bool isActive)
    {
        if (gobj == null)
            return false;

        GameObject son_gobj = GameObject_get_son(gobj, son_name);
        if (son_gobj == null)
            return false;

        son_gobj.SetActive(isActive);
        return true;
    } // ()

    /// <summary>
    /// Recursive variant that returns the changed child and logs when the child is missing.
    /// </summary>
    static public GameObject setActive_GameObject_son_recursive(GameObject gobj, string son_name, bool isActive)
    {
        if (gobj == null)
            return null;

        GameObject son_gobj = GameObject_get_son_recursive(gobj, son_name);
        if (son_gobj == null)
        {
            JLogger.Instance.JDebug_Error("Failed to find " + son_name + " gobj. looking under parent=" + gobj?.name);

            return null;
        }

        son_gobj.SetActive(isActive);

        return son_gobj;
    } // ()

    static public Slider set_slider_values(GameObject slider_gobj, int min, int max, int value)
    {
        if (slider_gobj == null)
            return null;

        var slider = slider_gobj.GetComponent<Slider>();
        if (slider == null)
            return null;

        // The range is set first because Slider clamps value to minValue..maxValue; setting value
        // before the new range would clamp it against the old one, e.g. value 150 with an old max
        // of 100 would stay at 100.
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;

        return slider;
    }

    static public Slider set_slider_values(GameObject slider_gobj, int value)
    {
        if (slider_gobj == null)
            return null;

        var slider = slider_gobj.GetComponent<Slider>();
        if (slider == null)
            return null;

        // Only value changes, so it is clamped to the slider's existing range.
        slider.value = value;

        return slider;
    }

    static public GameObject set_slider_values_recursive(GameObject gobj, string son_name, int min, int max, int value)
    {
        if (gobj == null)
            return null;

        GameObject slider_gobj = GameObject_get_son_recursive(gobj, son_name);
        if (slider_gobj == null)
        {
            JLogger.Instance.JDebug_Error("Failed to find " + son_name + " gobj. looking under parent=" + gobj?.name);

            return null;
        }

        set_slider_values(slider_gobj, min, max, value);

        return slider_gobj;
    }

    /// <summary>
    /// False means there is no TMP_Text component; gobj itself must not be null, since GetComponent
    /// is called on it directly.
    /// </summary>
    static public bool set_GameObject_text_alpha(GameObject gobj, float alpha)
    {
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text == null)
            return false;

        text.alpha = alpha;
        return true;
    }

    /// <summary>
    /// default_value lets callers choose a sentinel; get_object_alpha passes -999 to tell a missing
    /// text apart from a real alpha.
    /// </summary>
    static public float get_GameObject_text_alpha(GameObject gobj, float default_value)
    {
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text == null)
            return default_value;

        return text.alpha;
    }

    public static Color FromRGB(int r, int g, int b)
    {
        // Converts channel values from 0 to 255 into Unity's 0 to 1 floats, e.g. 255, 128, 0 gives
        // 1, about 0.502 and 0; alpha stays 1.
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    public static Color FromRGBA(int r, int g, int b, int a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    static public void set_GameObject_text_color(GameObject gobj, Color color)
    {
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text == null)
            return;

        text.color = color;
    }

    /// <summary>
    /// Red is returned as a visible marker when there is no text component.
    /// </summary>
    static public Color get_GameObject_text_color(GameObject gobj)
    {
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text == null)
            return Color.red;

        return text.color;
    }

    static public bool set_GameObject_text(GameObject gobj, string text)
    {
        if (gobj == null)
        {
            JLogger.Instance.JDebug_Error("set_GameObject_text() gobj==null");
            return false;
        }

        var TMP_text = gobj.GetComponent<TMPro.TMP_Text>();
        if (TMP_text == null)
        {
            JLogger.Instance.JDebug_Error("set_GameObject_text() gobj " + gobj.name + " doesnt have a text mesh pro component");
            return false;
        }

        TMP_text.text = text;
        return true;
    }

    /// <summary>
    /// Replaces every occurrence of find in the current text; an empty find makes string.Replace
    /// throw.
    /// </summary>
    static public bool Replace_GameObject_text(GameObject gobj, string find, string replace)
    {
        if (gobj == null)
        {
            JLogger.Instance.JDebug_Error("set_GameObject_text() gobj==null");
            return false;
        }

        var TMP = gobj.GetComponent<TMPro.TMP_Text>();
        if (TMP == null)
        {
            JLogger.Instance.JDebug_Error("set_GameObject_text() gobj " + gobj.name + " doesnt have a text mesh pro component");
            return false;
        }

        TMP.text = TMP.text.Replace(find, replace);
        return true;
    }

    static public string get_GameObject_text(GameObject gobj)
    {
        if (gobj == null)
        {
            JLogger.Instance.JDebug_Error("get_GameObject_text() gobj==null");
            return null;
        }

        var TMP_text = gobj.GetComponent<TMPro.TMP_Text>();
        if (TMP_text == null)
        {
            JLogger.Instance.JDebug_Error("get_GameObject_text() gobj " + gobj.name + " doesnt have a text mesh pro component");
            return null;
        }

        return TMP_text.text;
    }

    /// <summary>
    /// Keeps only the digit characters of the text and parses them, e.g. Score: -12/30 becomes
    /// 1230. Signs and separators are lost, no digits give default_value, and more digits than an
    /// int holds make the conversion fail and return default_value.
    /// </summary>
    static public int get_text_number(GameObject gobj, int default_value)
    {
        string text = get_GameObject_text(gobj);
        if (string.IsNullOrEmpty(text))
            return default_value;

        StringBuilder sb = new StringBuilder(text.Length);
        foreach (char ch in text)
        {
            if (Char.IsDigit(ch))
                sb.Append(ch);
        }

        return convert_to_int(sb.ToString(), default_value);
    }

    /// <summary>
    /// Quiet variant: returns false instead of logging when gobj, the child or its text component
    /// is missing.
    /// </summary>
    static public bool set_GameObject_son_text(GameObject gobj, string son_name, string text)
    {
        // search recursive son and set text
        if (gobj == null)
            return false;

        GameObject gobj1 = GameObject_get_son_recursive(gobj, son_name);
        if (gobj1 == null)
            return false;

        var TMP_text = gobj1.GetComponent<TMPro.TMP_Text>();
        if (TMP_text == null)
            return false;

        TMP_text.text = text;
        return true;
    }

    /// <summary>
    /// Looks up the sprite by case-insensitive name before searching for the child, so an unknown
    /// sprite returns null without touching the hierarchy; the child is expected to have an Image
    /// component.
    /// </summary>
    static public GameObject set_GameObject_son_sprite(GameObject gobj, string child_gobj_name, string sprite_name, Sprite[] sprites_array)
    {
        // search recursive son and set sprite
        if (string.IsNullOrEmpty(child_gobj_name))
            return null;

        if (string.IsNullOrEmpty(sprite_name))
            return null;

        Sprite sprite = get_character_sprite(sprite_name, sprites_array);
        if (sprite == null)
            return null;

        GameObject child_gobj = GameObject_get_son_recursive(gobj, child_gobj_name);
        if (child_gobj == null)
            return null;

        var image = child_gobj.GetComponent<UnityEngine.UI.Image>();
        image.sprite = sprite;

        return child_gobj;
    }

    /// <summary>
    /// Returns the recolored child, or null when the name is empty or the child or its Image is
    /// missing.
    /// </summary>
    static public GameObject set_GameObject_son_image_color(GameObject gobj, string child_gobj_name, Color color)
    {
        // search recursive son and set image color
        if (string.IsNullOrEmpty(child_gobj_name))
            return null;

        GameObject gobj1 = GameObject_get_son_recursive(gobj, child_gobj_name);
        if (gobj1 == null)
            return null;

        var image = gobj1.GetComponent<UnityEngine.UI.Image>();
        if (image == null)
            return null;

        image.color = color;

        return gobj1;
    }


    static public void set_GameObject_sprite(GameObject gobj, Sprite sprite)
    {
        if (gobj == null)
            return;

        var Image = gobj.GetComponent<UnityEngine.UI.Image>();
        Image.sprite = sprite;
    }

    /// <summary>
    /// Returns the first non-null sprite whose name matches ignoring case with an ordinal
    /// comparison; no match logs an error and returns null. sprite_list must not be null.
    /// </summary>
    static public Sprite get_character_sprite(string image_name, Sprite[] sprite_list)
    {
        foreach (Sprite element in sprite_list)
        {
            if (element == null)
                continue;

            if (element.name.Equals(image_name, StringComparison.OrdinalIgnoreCase))
                return element;
        }

        Debug.LogError("get_character_sprite() didnt find sprite " + image_name);

        // didnt find good image ... Null
        return null;
    }

    /// <summary>
    /// Collects objects in parent's hierarchy, parent and inactive objects included, whose
    /// lower-cased name contains the lower-cased prefix at an index from 0 to max_indexOff_index.
    /// With prefix btn and a limit of 2, MyBtn (index 2) is kept and TheBtn (index 3) is not; the
    /// default 0 means the name must start with the prefix. A null or empty prefix returns an empty
    /// list.
    /// </summary>
    static public List<GameObject> get_all_children_recursive(GameObject parent, string gobj_name_must_start_with, int max_indexOff_index = 0)
    {
        var children = parent.GetComponentsInChildren<Transform>(true); // get inactive as well.
        if (children == null || children.Length == 0)
        {
            JLogger.Instance.JDebug_Error("parent " + parent.name + " has no children");
            return new List<GameObject>(0);
        }

        List<GameObject> ret_list = new List<GameObject>(children.Length);

        if (gobj_name_must_start_with != null)
            gobj_name_must_start_with = gobj_name_must_start_with.ToLower();

        for (int i = 0; i < children.Length; i++)
        {
            GameObject gobj = children[i].gameObject;
            if (gobj == null)
                continue;

            if (string.IsNullOrEmpty(gobj_name_must_start_with))
                continue;

            string name = gobj.name;
            if (string.IsNullOrEmpty(name))
                continue;

            name = name.ToLower();

            int index = name.IndexOf(gobj_name_must_start_with);
            if (index >= 0 && index <= max_indexOff_index)
            {
                ret_list.Add(gobj);
            }
        }

        return ret_list;
    }

    /// <summary>
    /// Sets the state on parent and on every descendant, inactive ones included, so each child's
    /// own activeSelf flag is overwritten, not just the parent's.
    /// </summary>
    static public void SetActive_recursive(GameObject parent, bool active)
    {
        if (parent == null)
        {
            JLogger.Instance.JDebug_Error("SetActive_recursive() got a null parent");
            return;
        }

        var children = parent.GetComponentsInChildren<Transform>(true); // get inactive as well.
        if (children == null || children.Length == 0)
        {
            JLogger.Instance.JDebug_Error("parent " + parent.name + " has no children");
            return;
        }

        for (int i = 0; i < children.Length; i++)
        {
            GameObject gobj = children[i].gameObject;
            if (gobj == null)
                continue;

            gobj.SetActive(active);
        }
    } // ()

    /// <summary>
    /// Walks upward from son itself and returns the first object whose name contains
    /// searched_gobj_name anywhere, case-sensitive. Reaching the root without a match returns null,
    /// and after 100 levels it logs and gives up.
    /// </summary>
    static public GameObject get_gobj_parent_recursive(GameObject son, string searched_gobj_name)
    {
        GameObject ret = son;

        for (int i = 0; i < 100; i++)
        {
            if (son == null)
                return null;

            if (son.name.IndexOf(searched_gobj_name) >= 0)
            {
                return son;
            }

            if (son.transform.parent == null)
                return null;

            son = son.transform.parent.gameObject;
        }

        JLogger.Instance.JDebug_Error("Game object " + ret.name + " has more than 100 ancestors (parent of his parent ... 100 times). So something is wrong ... ");
        return null;
    } // ()

    /// <summary>
    /// Adds a new EventTrigger component on every call, so repeated calls leave several triggers on
    /// the object, each firing its own entry; a null gobj or callback does nothing.
    /// </summary>
    static public void AddEventTriggerListener(GameObject gobj, EventTriggerType eventType, Action<BaseEventData> callback)
    {
        if (gobj == null)
            return;

        if (callback == null)
            return;

        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = eventType,
            callback = new EventTrigger.TriggerEvent()
        };

        entry.callback.AddListener(new UnityAction<BaseEventData>(callback));

        var trigger = gobj.AddComponent<EventTrigger>();
        trigger.triggers.Add(entry);
    } // ()

    /// <summary>
    /// Wraps the callback so it also receives the title and description captured now; the wrapper
    /// casts the event data to PointerEventData. Clear acts only on the newly added component, and
    /// EventTrigger components added by earlier calls keep their entries.
    /// </summary>
    static public void AddEventTriggerListener4Pointer(GameObject gobj, EventTriggerType eventType, string title, string description, Action<PointerEventData, string, string> callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = eventType,
            callback = new EventTrigger.TriggerEvent()
        };

        entry.callback.AddListener(
            (data) =>
            {
                callback((PointerEventData)data, title, description);
            }
        );

        var trigger = gobj.AddComponent<EventTrigger>();
        trigger.triggers.Clear();
        trigger.triggers.Add(entry);
    } // ()

    /// <summary>
    /// Two calls, so gobj ends up with two new EventTrigger components, one for enter and one for
    /// exit, both carrying the same title and description.
    /// </summary>
    static public void set_entry_exit_events(GameObject gobj, string title, string description,
        Action<PointerEventData, string, string> OnPointerEnterCallback, Action<PointerEventData, string, string> OnPointerExitCallback)
    {
        AddEventTriggerListener4Pointer(gobj, EventTriggerType.PointerEnter, title, description, OnPointerEnterCallback);
        AddEventTriggerListener4Pointer(gobj, EventTriggerType.PointerExit, title, description, OnPointerExitCallback);
    } // ()

    /// <summary>
    /// eventData must be a PointerEventData or the cast throws. Returns the raycast hit or its
    /// nearest ancestor whose name contains parent_start_text, and null when nothing was hit.
    /// </summary>
    static public GameObject get_clicked_GameObject(BaseEventData eventData, string parent_start_text)
    {
        GameObject gobj = ((PointerEventData)eventData).pointerCurrentRaycast.gameObject;
        return JUtilities.get_gobj_parent_recursive(gobj, parent_start_text);
    } // ()

    /// <summary>
    /// Uses the world-space bounds of this object's own MeshRenderer only; children and other
    /// renderer types add nothing, and a missing renderer gives zero.
    /// </summary>
    static public Vector3 GameObject_get_size(GameObject gobj)
    {
        if (gobj == null)
            return Vector3.zero;

        MeshRenderer mesh_render = gobj.GetComponent<MeshRenderer>();
        if (mesh_render == null)
            return Vector3.zero;

        return mesh_render.bounds.size;
    } // ()


    /// <summary>
    /// Colors only the first match in priority order: text, then UI Image, then any Renderer. For a
    /// Renderer, reading material gives this renderer its own material instance, so other objects
    /// sharing the material are not affected.
    /// </summary>
    static public void set_object_color_generic(GameObject gobj, Color color)
    {
        if (gobj == null)
            return;

        // text color
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text != null)
        {
            text.color = color;
            return;
        }

        // image color
        var image = gobj.GetComponent<UnityEngine.UI.Image>();
        if (image != null)
        {
            image.color = color;
            return;
        }

        // mesh color
        var mesh_render = gobj.GetComponent<Renderer>();
        if (mesh_render != null)
        {
            mesh_render.material.SetColor("_Color", color);
            return;
        }
    } // ()

    /// <summary>
    /// Same priority order as the setter; red marks a null gobj or no supported component.
    /// </summary>
    static public Color get_object_color_generic(GameObject gobj)
    {
        if (gobj == null)
            return Color.red;

        // text color
        var text = gobj.GetComponent<TMPro.TMP_Text>();
        if (text != null)
        {
            return text.color;
        }

        // image color
        var image = gobj.GetComponent<UnityEngine.UI.Image>();
        if (image != null)
        {
            return image.color;
        }

        // mesh color
        var mesh_render = gobj.GetComponent<Renderer>();
        if (mesh_render != null)
        {
            return mesh_render.material.GetColor("_Color");
        }

        return Color.red;
    } // ()


    /// <summary>
    /// Also sets the material color, which the two-color overload below leaves unchanged.
    /// </summary>
    static public void set_object_lineRenderer_color(GameObject gobj, Color start_and_end_color)
    {
        if (gobj == null)
            return;

        LineRenderer lineRenderer = gobj.GetComponent<LineRenderer>();
        if (lineRenderer == null)
            return;

        lineRenderer.startColor = start_and_end_color;
        lineRenderer.endColor = start_and_end_color;
        lineRenderer.material.color = start_and_end_color;
    } // ()

    static public void set_object_lineRenderer_color(GameObject gobj, Color start_color, Color end_color)
    {
        if (gobj == null)
            return;

        LineRenderer lineRenderer = gobj.GetComponent<LineRenderer>();
        if (lineRenderer == null)
            return;

        lineRenderer.startColor = start_color;
        lineRenderer.endColor = end_color;
    } // ()

    static public void set_object_lineRenderer_start_color(GameObject gobj, Color start_color)
    {
        if (gobj == null)
            return;

        LineRenderer lineRenderer = gobj.GetComponent<LineRenderer>();
        if (lineRenderer == null)
            return;

        lineRenderer.startColor = start_color;
    } // ()

    static public void set_object_lineRenderer_end_color(GameObject gobj, Color end_color)
    {
        if (gobj == null)
            return;

        LineRenderer lineRenderer = gobj.GetComponent<LineRenderer>();
        if (lineRenderer == null)
            return;

        
        lineRenderer.endColor = end_color;
    } // ()

    /// <summary>
    /// Renderer path only, through the shader's _Color property on this renderer's own material
    /// instance.
    /// </summary>
    static public void set_object_color(GameObject gobj, Color color)
    {
        if (gobj == null)
            return;

        var meshRenderer = gobj.GetComponent<Renderer>();
        if (meshRenderer == null)
            return;

        meshRenderer.material.SetColor("_Color", color);
    }

    static public bool set_object_image_color(GameObject gobj, Color color)
    {
        if (gobj == null)
            return false;

        var image = gobj.GetComponent<Image>();
        if (image == null)
        {
            Debug.Log("set_object_image_color() gobj " + gobj.name + " doesnt have an image component");
            return false;
        }

        image.color = color;
        return true;
    }

    static public Color get_object_image_color(GameObject gobj, Color default_color)
    {
        if (gobj == null)
            return default_color;

        var image = gobj.GetComponent<Image>();
        if (image == null)
        {
            Debug.Log("get_object_image_color() gobj " + gobj.name + " doesnt have an image component");
            return default_color;
        }

        return image.color;
    }

    /// <summary>
    /// Every matching component is changed: the CanvasGroup alpha is set whenever one is present,
    /// and text and Image are both tried because both calls run before the OR. Only when neither
    /// text nor Image exists is the Renderer's _Color alpha changed; gobj must not be null.
    /// </summary>
    static public bool set_object_alpha(GameObject gobj, float alpha)
    {
        // if gobj is text
        set_CanvasGroup_alpha(gobj, alpha);
        bool is_text = set_GameObject_text_alpha(gobj, alpha);
        bool is_image = set_object_image_alpha(gobj, alpha);
        if (is_text || is_image)
            return true;

        // if gobj is object
        var render = gobj.GetComponent<Renderer>();
        if (render == null)
            return false;

        Color c = render.material.GetColor("_Color");
        c.a = alpha;
        render.material.SetColor("_Color", c);

        return true;
    }

    /// <summary>
    /// Reads Image, then text, then CanvasGroup, with -999 marking a missing component so any alpha
    /// of 0 or more counts as found; with none of them it reports 1. Renderer alpha is not read
    /// here.
    /// </summary>
    static public float get_object_alpha(GameObject gobj)
    {
        float alpha = get_object_image_alpha(gobj, -999, false);
        if (alpha >= 0)
            return alpha;

        alpha = get_GameObject_text_alpha(gobj, -999);
        if (alpha >= 0)
            return alpha;

        alpha = get_CanvasGroup_alpha(gobj);
        if (alpha < 0)
            return 1; // fully opaque

        return alpha;
    }

    // returns false, when couldnt find an image component
    static public bool set_object_image_alpha(GameObject gobj, float alpha)
    {
        if (gobj == null)
            return false;

        Image image = gobj.GetComponent<Image>();
        if (image == null)
            return false;

        Color c = image.color;
        c.a = alpha;
        image.color = c;
        return true;
    }

    static public float get_object_image_alpha(GameObject gobj, float default_alpha, bool warn_if_no_image_component = true)
    {
        if (gobj == null)
            return default_alpha;

        var image = gobj.GetComponent<Image>();
        if (image == null)
        {
            if (warn_if_no_image_component)
                Debug.Log("get_object_image_alpha() gobj " + gobj.name + " doesnt have an image component");

            return default_alpha;
        }

        return image.color.a;
    }

    /// <summary>
    /// Black, rather than the red used by the generic getters, marks a null gobj or a missing
    /// Renderer.
    /// </summary>
    internal static Color get_object_color(GameObject gobj)
    {
        if (gobj == null)
            return Color.black;

        var renderer = gobj.GetComponent<Renderer>();
        if (renderer == null)
            return Color.black;

        return renderer.material.GetColor("_Color");
    }

    /// <summary>
    /// Uses Material.color rather than SetColor with _Color; reading material gives this renderer
    /// its own material copy.
    /// </summary>
    internal static void set_object_alpha_renderer(GameObject gobj, float alpha)
    {
        if (gobj == null)
            return;

        Renderer renderer = gobj.GetComponent<Renderer>();
        if (renderer == null)
            return;

        Color c = renderer.material.color;
        c.a = alpha;

        renderer.material.color = c;
    }

    #region text TMP
    /// <summary>
    /// Instantiating the component clones its whole GameObject and returns the copy's TMP_Text.
    /// SetParent with worldPositionStays false keeps the clone's local position, rotation and scale
    /// relative to the new parent.
    /// </summary>
    static public TMP_Text duplicate_TMP(GameObject parent, TMP_Text source_tmp, Color color, string text)
    {
        // Create a copy of the existing TextMeshPro instance
        TMP_Text source_clone = GameObject.Instantiate(source_tmp);
        if (source_clone == null)
            return null;

        // Set the parent of the cloned instance to the parent GameObject
        source_clone.text = text;
        source_clone.transform.SetParent(parent.transform, false);

        // Match the color
        source_clone.color = color;

        return source_clone;
    }

    /// <summary>
    /// Adds a world-space TextMeshPro, not a UI text, to a new root object placed at position in
    /// world space.
    /// </summary>
    static public GameObject create_gobj_with_text_component(string gobj_name, string text, Color color, int font_size, Vector3 position, Vector3 scale)
    {
        var gobj = new GameObject(gobj_name);
        var s = gobj.AddComponent<TextMeshPro>();
        s.text = text;
        s.fontSize = font_size;
        s.color = color;
        gobj.transform.position = position;
        gobj.transform.localScale = scale;
        return gobj;
    } // ()

    static public GameObject create_gobj_with_text_component(string gobj_name, string text, Color color, int font_size = 24)
    {
        Vector3 position = new Vector3(0, 0, 0);
        Vector3 scale = new Vector3(1, 1, 1);

        return create_gobj_with_text_component(gobj_name, text, color, font_size, position, scale);
    }

    static public void set_anchored_position(GameObject UI_element, float x, float y)
    {
        if (UI_element == null)
        {
            JLogger.Instance.JDebug_Error("set_anchored_position() UI_element==null");
            return;
        }

        var rectTransform = UI_element.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            JLogger.Instance.JDebug_Error("set_anchored_position() rectTransform==null");
            return;
        }

        rectTransform.anchoredPosition = new Vector2(x, y);
    } // ()

    static public Vector2 get_anchored_position(GameObject UI_element)
    {
        if (UI_element == null)
        {
            JLogger.Instance.JDebug_Error("set_anchored_position() UI_element==null");
            return Vector2.zero;
        }

        var rectTransform = UI_element.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            JLogger.Instance.JDebug_Error("set_anchored_position() rectTransform==null");
            return Vector2.zero;
        }

        return rectTransform.anchoredPosition;
    } // ()

    static public void set_UI_gobj_width_and_height(GameObject UI_element, float width, float height)
    {
        if (UI_element == null)
        {
            JLogger.Instance.JDebug_Error("set_UI_gobj_width_and_height() UI_element==null");
            return;
        }

        var rectTransform = UI_element.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            JLogger.Instance.JDebug_Error("set_UI_gobj_width_and_height() rectTransform==null");
            return;
        }

        // sizeDelta equals the width and height only when the anchors meet at one point; with
        // stretched anchors it is the difference from the anchor rectangle instead.
        rectTransform.sizeDelta = new Vector2(width, height);
    } // ()

    /// <summary>
    /// UI_element must not be null, and its RectTransform is expected to be present.
    /// </summary>
    static public Vector2 get_TMP_anchored_position(TMP_Text UI_element)
    {
        var rectTransform = UI_element.GetComponent<RectTransform>();
        return rectTransform.anchoredPosition;
    }

    /// <summary>
    /// Shifts the anchored position by the deltas and returns the new position.
    /// </summary>
    static public Vector2 move_TMP_anchored_position(TMP_Text UI_element, float delta_x, float delta_y)
    {
        var rectTransform = UI_element.GetComponent<RectTransform>();

        Vector2 v = rectTransform.anchoredPosition;
        v.x += delta_x;
        v.y += delta_y;

        rectTransform.anchoredPosition = v;
        return v;
    }


    static public void set_CanvasGroup_alpha(GameObject gobj, float alpha) // this is for showing/hiding using tween
    {
        if (gobj == null)
            return;

        var canvasGroup = gobj.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            return;

        canvasGroup.alpha = alpha;
    } // ()

    /// <summary>
    /// -1 marks a null gobj or a missing CanvasGroup, which callers test with less than 0.
    /// </summary>
    static public float get_CanvasGroup_alpha(GameObject gobj)
    {
        if (gobj == null)
            return -1;

        var canvasGroup = gobj.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            return -1;

        return canvasGroup.alpha;
    } // ()
    #endregion text tmp

    /// <summary>
    /// Does nothing when the light is not found; get_light_by_name has already logged the reason.
    /// </summary>
    internal static void set_light_intensity(string light_gobj_name, float intensity)
    {
        Light light = get_light_by_name(light_gobj_name);
        if (light == null)
            return;

        light.intensity = intensity;
    }

    /// <summary>
    /// GameObject.Find matches only active objects by name, so an inactive light is reported as not
    /// found.
    /// </summary>
    public static Light get_light_by_name(string light_gobj_name)
    {
        var ambient_light_gobj = GameObject.Find(light_gobj_name);
        if (ambient_light_gobj == null)
        {
            JLogger.Instance.JDebug_Error("didnt find DirectionalLight named " + light_gobj_name);
            return null;
        }

        var light = ambient_light_gobj.GetComponent<Light>();
        if (light == null)
        {
            JLogger.Instance.JDebug_Error("didnt find Light component of light object " + light_gobj_name);
            return null;
        }

        return light;
    }

    /// <summary>
    /// Fades light intensity linearly from start_value to end_value over wall-clock time, so the
    /// time scale has no effect; float.MinValue as start_value means use the current intensity. The
    /// same value also drives skybox _Exposure, reflection intensity and the ambient sky color,
    /// scaled from the color captured at start. Example: start 1, end 0.2 and duration 2 s; at 0.5
    /// s progress is 0.75 and the value is 0.2 plus 0.75 times 0.8, which is 0.8.
    /// </summary>
    static public IEnumerator fade_light(string light_name, float duration_in_seconds, float end_value, float start_value = float.MinValue)
    {
        var st = DateTime.UtcNow;

        var light = get_light_by_name(light_name);
        if (light == null)
            yield break;

        var amb = RenderSettings.ambientLight;

        var skybox_start_color = RenderSettings.ambientSkyColor;

        if (start_value == float.MinValue)
            start_value = light.intensity;

        while (true)
        {
            double ts = (DateTime.UtcNow - st).TotalSeconds;
            if (ts >= duration_in_seconds)
                break;

            double one_to_zero_progress = (duration_in_seconds - ts) / duration_in_seconds;
            float value = end_value + (float)(one_to_zero_progress * (start_value - end_value));

            light.intensity = value;

            RenderSettings.skybox.SetFloat("_Exposure", value);
            RenderSettings.ambientSkyColor = factor_color(skybox_start_color, value);
            RenderSettings.reflectionIntensity = value;

            yield return null;
        }

        // After the loop the end value is applied once more, because the last frame usually lands
        // short of the full duration.
        light.intensity = end_value;
        RenderSettings.skybox.SetFloat("_Exposure", end_value);
        RenderSettings.ambientSkyColor = factor_color(skybox_start_color, end_value);
        RenderSettings.reflectionIntensity = end_value;
    } // ()

    /// <summary>
    /// Calls frame_func every frame with progress falling from 1 toward 0 by wall-clock time, then
    /// once with exactly 0 so the end state is reached, and then finish_func if one is given.
    /// Example: with a 2 s duration, 0.5 s taken gives 0.75. A duration of 0 or less skips the
    /// loop, so only the final 0 step and the finish callback run, both in the same frame.
    /// </summary>
    static public IEnumerator coroutine_interpolate(float duration_in_seconds, object data, Action<float, object> frame_func,
        Action<object> finish_func = null, object finish_function_parameter = null)
    {
        DateTime st = DateTime.UtcNow;
        while (true)
        {
            double taken = (DateTime.UtcNow - st).TotalSeconds;
            if (taken >= duration_in_seconds)
                break;

            float one_to_zero_progress = (float)((duration_in_seconds - taken) / duration_in_seconds);
            frame_func(one_to_zero_progress, data);
            yield return null;
        }

        // finished ... must set it a last time
        frame_func(0, data);

        if (finish_func == null)
            yield break;

        finish_func(finish_function_parameter);
    } // ()

    /// <summary>
    /// Grows the object from scale 0 to end_scale while turning it num_of_360_spins full turns
    /// about Z; see inflate_and_turn_frameStep.
    /// </summary>
    static public IEnumerator animate_object_zero_to_endScale(GameObject gobj, float duration_in_seconds, float end_scale, int num_of_360_spins = 0, Action<object> finish_callback = null, object finish_function_parameter = null)
    {
        (GameObject gobj, float end_scale, int num_of_360_spins) t = new(gobj, end_scale, num_of_360_spins);
        yield return coroutine_interpolate(duration_in_seconds, t, inflate_and_turn_frameStep, finish_callback, finish_function_parameter);
    } // ()

    static public IEnumerator animate_object_scale_and_spin(GameObject gobj, float duration_in_seconds, float end_scale, int num_of_360_spins,
        Action<object> finish_callback = null, object finish_function_parameter = null)
    {
        // Only the x scale is read as the starting point, so the object ends uniformly scaled even
        // if it began non-uniform.
        float start_scale = gobj.transform.localScale.x;
        (GameObject gobj, float start_scale, float end_scale, int num_of_360_spins) t = new(gobj, start_scale, end_scale, num_of_360_spins);
        yield return coroutine_interpolate(duration_in_seconds, t, Scale_and_turn_frameStep, finish_callback, finish_function_parameter);
    } // ()

    /// <summary>
    /// Fades the TMP text alpha up from 0 to end_alpha, not from its current alpha; see
    /// animate_alpha_frameStep.
    /// </summary>
    static public IEnumerator animate_text_alpha(GameObject gobj, float duration_in_seconds, float end_alpha)
    {
        (GameObject gobj, float end_alpha) t = new(gobj, end_alpha);
        yield return coroutine_interpolate(duration_in_seconds, t, animate_alpha_frameStep);
    } // ()

    /// <summary>
    /// Without a CanvasGroup the start alpha is -1, and the routine waits only one frame before
    /// interpolating anyway; the frame step then finds no CanvasGroup and changes nothing.
    /// </summary>
    static public IEnumerator animate_CanvasGroup_alpha(GameObject gobj, float duration_in_seconds, float end_alpha, Action<object> finish_func = null, object finish_function_param = null)
    {
        float start_alpha = get_CanvasGroup_alpha(gobj);
        if (start_alpha < 0)
            yield return null;

        (GameObject gobj, float start_alpha, float end_alpha) t = new(gobj, start_alpha, end_alpha);
        yield return coroutine_interpolate(duration_in_seconds, t, animate_CanvasGroup_alpha_frameStep, finish_func, finish_function_param);
    } // ()

    /// <summary>
    /// Linear from start (Item2) to end (Item3): progress 1 gives the start and 0 gives the end,
    /// e.g. 0 to 1 at progress 0.25 gives 0.75. The cast needs the tuple built by
    /// animate_CanvasGroup_alpha with exactly these element types.
    /// </summary>
    static void animate_CanvasGroup_alpha_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, float, float>)data_obj;
        if (data.Item1 == null)
            return;

        var canvasGroup = data.Item1.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            return;

        var current_alpha = canvasGroup.alpha;

        var delta = data.Item3 - data.Item2;
        var new_alpha = data.Item2 + (1 - one_to_zero_progress) * delta;

        canvasGroup.alpha = new_alpha;
    } // ()

    /// <summary>
    /// The alpha is 1 minus progress, times the end alpha, so the text fades in from 0; with an end
    /// of 0.8 and progress 0.5 it is 0.4.
    /// </summary>
    static void animate_alpha_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, float>)data_obj;
        if (data.Item1 == null)
            return;

        var tmp = data.Item1.GetComponent<TMP_Text>();
        if (tmp == null)
            return;

        float alpha = (1 - one_to_zero_progress) * data.Item2;
        tmp.alpha = alpha;
    } // ()


    /// <summary>
    /// Moves the RectTransform's anchored position linearly to end_position. When it is already
    /// there, the routine ends at once and finished_func is not called; otherwise finished_func
    /// receives null.
    /// </summary>
    static public IEnumerator animate_object_2D_position(GameObject gobj, float duration_in_seconds, Vector2 end_position,
        Action<object> finished_func = null)
    {
        var rect = gobj.GetComponent<RectTransform>();
        var start_position = rect.anchoredPosition;

        if (start_position == end_position)
            yield break;

        (GameObject gobj, Vector2 start_position, Vector2 end_position) t = new(gobj, start_position, end_position);
        yield return coroutine_interpolate(duration_in_seconds, t, animate_gobj_2D_position_frameStep, finished_func);
    } // ()

    /// <summary>
    /// Start position and scale are captured when the coroutine first runs, not when it is created;
    /// the object needs a RectTransform.
    /// </summary>
    static public IEnumerator animate_object_2D_position_and_scale(GameObject gobj, float duration_in_seconds, Vector2 end_position, Vector3 end_scale,
        Action<object> finished_func = null, object finish_function_parameter = null)
    {
        (GameObject gobj, Vector2 start_position, Vector2 end_position, Vector3 start_scale, Vector3 end_scale) t = new(gobj, gobj.GetComponent<RectTransform>().anchoredPosition, end_position, gobj.transform.localScale, end_scale);
        yield return coroutine_interpolate(duration_in_seconds, t, animate_gobj_2D_position_and_scale_frameStep, finished_func, finish_function_parameter);
    } // ()

    /// <summary>
    /// Interpolates position (Item2 to Item3) and full 3D scale (Item4 to Item5) by 1 minus
    /// progress.
    /// </summary>
    static void animate_gobj_2D_position_and_scale_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, Vector2, Vector2, Vector3, Vector3>)data_obj;
        if (data.Item1 == null)
            return;

        data.Item1.GetComponent<RectTransform>().anchoredPosition = data.Item2 + (data.Item3 - data.Item2) * (1 - one_to_zero_progress);
        data.Item1.transform.localScale = data.Item4 + (data.Item5 - data.Item4) * (1 - one_to_zero_progress);
    } // ()

    /// <summary>
    /// A missing Image makes the start color equal end_color, so the routine ends without
    /// animating.
    /// </summary>
    static public IEnumerator animate_object_image_color(GameObject gobj, float duration_in_seconds, Color end_color)
    {
        Color start_color = get_object_image_color(gobj, end_color);

        if (start_color == end_color)
            yield break;

        (GameObject gobj, Color start_color, Color end_color) t = new(gobj, start_color, end_color);
        yield return coroutine_interpolate(duration_in_seconds, t, animate_image_color_frameStep);
    } // ()

    /// <summary>
    /// Same linear step as the position-and-scale version, position only.
    /// </summary>
    static void animate_gobj_2D_position_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, Vector2, Vector2>)data_obj;
        if (data.Item1 == null)
            return;

        var position = data.Item2 + (data.Item3 - data.Item2) * (1 - one_to_zero_progress);
        var rect = data.Item1.GetComponent<RectTransform>();
        rect.anchoredPosition = position;
    } // ()

    /// <summary>
    /// Color arithmetic is per channel including alpha, so the fade also blends transparency; the
    /// write goes through set_object_image_color, which logs when the Image is gone.
    /// </summary>
    static void animate_image_color_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, Color, Color>)data_obj;
        if (data.Item1 == null)
            return;

        float factor = 1 - one_to_zero_progress;

        var delta = data.Item3 - data.Item2;
        Color c = data.Item2 + factor * delta;

        set_object_image_color(data.Item1, c);
    }

    /// <summary>
    /// The scale is (1 - p) times the end plus p times the start, running from Item2 to Item3; with
    /// start 1, end 3 and p 0.5 the scale is 2. The rotation is set absolutely to (1 - p) times
    /// spins times 360 degrees about Z, ending on a whole turn; with 0 spins the rotation is left
    /// as it is.
    /// </summary>
    static void Scale_and_turn_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, float, float, int>)data_obj;
        if (data.Item1 == null)
            return;

        float scale = (1 - one_to_zero_progress) * data.Item3 + one_to_zero_progress * data.Item2;

        data.Item1.transform.localScale = new Vector3(scale, scale, scale);

        if (data.Item4 != 0)
        {
            var factor = (1 - one_to_zero_progress) * data.Item4;
            data.Item1.transform.rotation = Quaternion.Euler(0, 0, factor * 360);
        }
    }

    /// <summary>
    /// The scale grows from 0 to Item2 and is left untouched when Item2 is 0; the rotation works as
    /// in Scale_and_turn_frameStep, e.g. 2 spins at progress 0.5 gives 360 degrees.
    /// </summary>
    static void inflate_and_turn_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null) return;
        var data = (System.ValueTuple<GameObject, float, int>)data_obj;
        if (data.Item1 == null)
            return;

        if (data.Item2 != 0)
        {
            var factor = (1 - one_to_zero_progress) * data.Item2;
            data.Item1.transform.localScale = new Vector3(factor, factor, factor);
        }

        if (data.Item3 != 0)
        {
            var factor = (1 - one_to_zero_progress) * data.Item3;
            data.Item1.transform.rotation = Quaternion.Euler(0, 0, factor * 360);
        }
    }

    // check if there is connectivity - if not, return false. no need to issue a request
    static public bool check_internet_access()
    {
        // Only reports whether any network is available; a request can still fail when one is.
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return false;

        return true;
    } // ()

    /// <summary>
    /// Joins the parts with single slashes after turning backslashes into slashes, skipping null
    /// parts after the first, e.g. (root/, /b\c, null, d) gives root/b/c/d. A null or missing first
    /// part returns an empty string.
    /// </summary>
    static public string CombineUrls(params string[] urls)
    {
        if (urls == null || urls.Length == 0 || urls[0] == null)
            return "";

        string url = urls[0];
        url = url.Replace("\\", "/");

        for (int i = 1; i < urls.Length; i++)
        {
            var u = urls[i];
            if (u == null)
                continue;

            u = u.Replace("\\", "/");
            u = u.TrimStart('/');

            url = url.TrimEnd('/') + "/" + u;
        }

        return url;
    } // ()

    /// <summary>
    /// Appends keys_and_values as key=value pairs joined by &amp; after a ?, e.g. (id, 5, name,
    /// null) gives ?id=5&amp;name=, using ToString() without URL escaping. An odd count logs an
    /// error and ends without calling either callback.
    /// </summary>
    static public IEnumerator get_request(string url, Action<string> reply_is_ready, Action<string> failed_func, params object[] keys_and_values)
    {
        // check if there is connectivity - if not, return false. no need to issue a request
        if (!check_internet_access())
        {
            failed_func("No Internet Connection");
            yield break;
        }

        if (keys_and_values != null && keys_and_values.Length > 0)
        {
            if (keys_and_values.Length % 2 != 0)
            {
                JLogger.Instance.JDebug_Error($"get_request has an odd number of elements. length={keys_and_values.Length} url={url}");
                yield break;
            }

            StringBuilder strb = new StringBuilder();

            strb.Append("?");
            for (int i = 0; i < keys_and_values.Length; i += 2)
            {
                if (keys_and_values[i] == null)
                {
                    JLogger.Instance.JDebug_Error($"get_request() key with index{i} is null. url={url}");
                    continue;
                }

                if (i != 0)
                    strb.Append("&");

                var value = keys_and_values[i + 1];
                string value_str = value == null ? "" : value.ToString();
                strb.Append(keys_and_values[i]?.ToString() + "=" + value_str);
            }

            url += strb.ToString();
        } // if keys_and_values

        // Yielding the inner coroutine makes Unity run it to completion before this one resumes,
        // and the inner call checks connectivity again.
        yield return get_request(url, reply_is_ready, failed_func);
    } // ()

    /// <summary>
    /// Dictionary variant: each pair is written with a trailing &amp;, and the last one is cut
    /// afterwards; values are not escaped, and pairs follow the dictionary's enumeration order.
    /// </summary>
    static public IEnumerator get_request(string url, Dictionary<string, string> key_value_dic, Action<string> reply_is_ready, Action<string> failed_func)
    {
        // check if there is connectivity - if not, return false. no need to issue a request
        if (!check_internet_access()) 
        {
            failed_func("No Internet Connection");
            yield break; 
        }

        if (key_value_dic != null && key_value_dic.Count > 0)
        {
            StringBuilder strb = new StringBuilder();

            strb.Append("?");
            foreach (var kv in key_value_dic)
            {
                if (kv.Key == null)
                {
                    JLogger.Instance.JDebug_Error("get_request() key is null. url=" + url);
                    continue;
                }

                string value = kv.Value;
                if (value == null)
                    value = "";
                strb.Append(kv.Key + "=" + value + "&");
            } // for

            // remove last &
            strb.Length--;

            url += strb.ToString();
        } // if keys_and_values

        yield return get_request(url, reply_is_ready, failed_func);
    } // ()

    /// <summary>
    /// Sends a GET with the response body buffered in memory. Failure calls failed_func with the
    /// error text; success passes the body text to data_is_ready, or logs it when that is null. An
    /// empty url only logs, calling neither callback.
    /// </summary>
    static public IEnumerator get_request(string url, System.Action<string> data_is_ready, Action<string> failed_func)
    {
        // check if there is connectivity - if not, return false. no need to issue a request
        if (!check_internet_access())
        { 
            failed_func("No Internet Connection");
            yield break;
        }

        if (string.IsNullOrEmpty(url))
        {
            Debug.Log("download_text() url is null !!!");
        }
        else
        {
            // The using block disposes the request after the callbacks return.
            using (UnityWebRequest www = new UnityWebRequest(url))
            {
                www.downloadHandler = new DownloadHandlerBuffer();
                yield return www.SendWebRequest(); // download in separate thread

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                    failed_func(www.error);
                }
                else
                {
                    if (data_is_ready != null)
                        data_is_ready(www.downloadHandler.text);
                    else
                        Debug.Log("download function is null ! text downloaded=" + www.downloadHandler.text);
                }
            }
        }
    } // ()


    /// <summary>
    /// Downloads raw bytes; a null callback ends before any request is made, and a failure is only
    /// logged, so data_is_ready runs only on success.
    /// </summary>
    static public IEnumerator download_bytes(string url, System.Action<byte[]> data_is_ready)
    {
        if (data_is_ready == null)
        {
            Debug.Log("Action data_is_ready==null !");
            yield break;
        }

        UnityWebRequest www = new UnityWebRequest(url);
        www.downloadHandler = new DownloadHandlerBuffer();

        yield return www.SendWebRequest(); // download in separate thread

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("loaded binary " + url + " successfully");
            data_is_ready(www.downloadHandler.data);
        }
    } // ()

    /// <summary>
    /// Posts the pairs as a form; a null or empty dictionary sends nothing and calls neither
    /// callback. The using declaration disposes the request when the coroutine ends.
    /// </summary>
    static public IEnumerator Post_to_server(string url, Dictionary<string, string> key_value_dic, Action sent_successfully, Action sending_failed)
    {
        if (key_value_dic == null || key_value_dic.Count == 0)
            yield break;

        using UnityWebRequest www = UnityWebRequest.Post(url, key_value_dic);

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Post_to_server() failed. error=" + www.error + " -- url=" + url);
            if (sending_failed != null)
                sending_failed();
        }
        else
        {
            Debug.Log("Post_to_server() upload complete!");
            if (sent_successfully != null)
                sent_successfully();
        }
    } // ()

    /// <summary>
    /// Posts json as the raw body with content type application/json; empty json sends nothing and
    /// calls neither callback.
    /// </summary>
    static public IEnumerator Post_to_server_json(string url, string json, System.Action sent_successfully = null, System.Action sending_failed = null)
    {
        if (string.IsNullOrEmpty(json))
            yield break;

        using UnityWebRequest www = UnityWebRequest.Post(url, json, "application/json");

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Post_to_server_json() failed. error=" + www.error);
            if (sending_failed != null)
                sending_failed();
        }
        else
        {
            Debug.Log("Post_to_server_json() upload complete!");
            if (sent_successfully != null)
                sent_successfully();
        }
    } // ()


    /// <summary>
    /// Reuses an existing SimpleTooltip and just replaces its infoLeft text; the style is applied
    /// only to a newly added tooltip. Both checks use Unity's object truth test, so a destroyed
    /// component counts as absent.
    /// </summary>
    static public SimpleTooltip AddTooltip(GameObject gobj, string tooltipText = null,
        SimpleTooltipStyle dynamicTooltipStyle = null)
    {
        // Add a tooltip if possible
        var existingTooltip = gobj.GetComponent<SimpleTooltip>();

        // Already has a tooltip??  return it.
        if (existingTooltip)
        {
            existingTooltip.infoLeft = tooltipText;
            return existingTooltip;
        }

        // Add a new tooltip.
        var tooltip = gobj.AddComponent<SimpleTooltip>();
        tooltip.infoLeft = tooltipText;

        if (dynamicTooltipStyle)
        {
            tooltip.simpleTooltipStyle = dynamicTooltipStyle;
        }

        return tooltip;
    } // ()
    #endregion gameobject set/get functions

    #region data conversion functions
    /// <summary>
    /// Scales r, g and b by factor and resets alpha to 1, because the three-argument Color sets a
    /// to 1: (0.5, 0.4, 0.2, 0.3) with factor 0.5 gives (0.25, 0.2, 0.1, 1). Results are not
    /// clamped.
    /// </summary>
    static public Color factor_color(Color color, float factor)
    {
        return new Color(color.r * factor, color.g * factor, color.b * factor);
    }

    /// <summary>
    /// Convert.ToInt32 rounds non-integral numbers to the nearest even integer (2.5 gives 2, 3.5
    /// gives 4), while strings must hold plain integers. The text 12.5 throws, which is caught and
    /// logged and gives default_value, and so do overflow and unsupported types.
    /// </summary>
    static public int convert_to_int(object obj, int default_value)
    {
        // check null values.  It will convert it to "0"
        if (obj == null)
            return default_value;

        // take care of empty string. it will convert it to "0"
        if ((obj is string) && ((string)obj == String.Empty))
            return default_value;

        // try the conversion
        // if it not convertable. will return null anyway
        try
        {
            return Convert.ToInt32(obj);
        }
        catch (Exception ex)
        {
            Debug.Log("Failed to convert to int. ex=" + ex);
            return default_value;
        }
    } // ()


    /// <summary>
    /// Generic form using Convert.ChangeType, with the same fallbacks for null and the empty
    /// string; a failed conversion is caught, logged and gives default_value.
    /// </summary>
    static public T convert_to<T>(object obj, T default_value)
    {
        // check null values.  
        if (obj == null)
            return default_value;

        // take care of empty string. 
        if ((obj is string str) && (str == string.Empty))
            return default_value;

        // try the conversion
        // if it not convertable. will return null anyway
        try
        {
            return (T)Convert.ChangeType(obj, typeof(T));
        }
        catch (Exception ex)
        {
            Debug.Log("Failed to convert to int. ex=" + ex);
            return default_value;
        }
    } // ()
    #endregion data conversion functions


    #region generic number specialized function
    /// <summary>
    /// Returns the digits most significant first and ignores the sign: -305 gives [3, 0, 5], and 0
    /// gives an empty list because the loop needs u &gt; 0. int.MinValue makes Math.Abs throw
    /// OverflowException.
    /// </summary>
    static public List<int> GetNumberDigits(int theNumber)
    {
        List<int> digitList = new List<int>();
        for (var u = System.Math.Abs(theNumber); u > 0; u = u / 10)
        {
            var digit = u % 10;
            digitList.Add(digit);
        }

        digitList.Reverse();
        return digitList;
    }
    #endregion generic number specialized function

    #region physical functions
    /// <summary>
    /// Interpolates linearly by elapsed time, treating a zero duration as one second. Once utcNow
    /// reaches start plus duration it returns true and the exact target; before that it returns
    /// false and the point along the line, e.g. 1 s into a 4 s flight is a quarter of the way. A
    /// utcNow before startUtc gives a negative fraction, a point behind the start.
    /// </summary>
    internal static bool interpolate_position_till_target(Vector3 start_location, Vector3 target_location,
        System.DateTime startUtc, System.DateTime utcNow, TimeSpan flight_duration, out Vector3 interpolated_position)
    {
        if (flight_duration == TimeSpan.Zero)
            flight_duration = new TimeSpan(0, 0, 1);

        DateTime targetUtc = startUtc + flight_duration;
        if (utcNow >= targetUtc)
        {
            interpolated_position = target_location;
            return true;
        }

        // NormalizedBallTime holds value between 0 and 1, describing position in time from start to end
        double NormalizedTime = (utcNow - startUtc).TotalSeconds / (flight_duration.TotalSeconds);

        interpolated_position = start_location + (float)NormalizedTime * (target_location - start_location);
        return false;
    } // ()

    /// <summary>
    /// Same interpolation without the arrival clamp: the returned fraction and position keep
    /// growing past 1 after the duration, so the caller decides when to stop.
    /// </summary>
    static public double interpolate_position(Vector3 start_location, Vector3 target_location,
        System.DateTime startUtc, System.DateTime utcNow, TimeSpan flight_duration, out Vector3 interpolated_position)
    {
        if (flight_duration == TimeSpan.Zero)
            flight_duration = new TimeSpan(0, 0, 1);

        DateTime targetUtc = startUtc + flight_duration;

        // NormalizedBallTime holds value between 0 and 1, describing position in time from start to end
        double NormalizedTime = (utcNow - startUtc).TotalSeconds / (flight_duration.TotalSeconds);

        interpolated_position = start_location + (float)NormalizedTime * (target_location - start_location);
        return NormalizedTime;
    } // ()

    #endregion physical functions


    #region hashset functions
    /// <summary>
    /// Writes the ints separated by commas in the set's enumeration order, which need not be
    /// sorted, so {3, 7} can give 3,7 or 7,3. Null or empty input returns null rather than an empty
    /// string.
    /// </summary>
    static public string hashset_to_comma_separated_string(HashSet<int> hs)
    {
        if (hs == null || hs.Count == 0)
            return null;

        StringBuilder strb = new StringBuilder();

        foreach (int x in hs)
            strb.Append(x.ToString() + ",");

        // remove last char
        strb.Length--;
        return strb.ToString();
    }
    #endregion hashset functions

    #region extract from json encoded string
    /// <summary>
    /// Finds the first "fieldName": anywhere in json, ignoring case and nesting, and reads at most
    /// 12 digits right after the colon. {"Score":1234} with score gives 1234. A space after the
    /// colon, a minus sign, quotes or null give no digits and so default_value, and more digits
    /// than an int holds fail the conversion and give default_value too.
    /// </summary>
    public static int get_int_number_from_json(string json, string fieldName, int default_value)
    {
        if (String.IsNullOrEmpty(fieldName))
            return default_value;

        string str = @"""" + fieldName + @""":";

        int id = json.IndexOf(str, StringComparison.OrdinalIgnoreCase);
        if (id < 0)
            return default_value;

        // now features may come: null or 1234
        // look for digits after the name
        StringBuilder strb = new StringBuilder(10);
        int start = id + str.Length;

        for (int i = start; i < start + 12; i++)
        {
            char c = json[i];
            if (!Char.IsDigit(c))
                break;

            strb.Append(c);
        } // while

        return convert_to_int(strb.ToString(), default_value);
    }
    #endregion extract from json encoded string

    #region special player id area
    /// <summary>
    /// Returns true for the fixed ids 1, 2, 52, 72, 75 and 108 to 110 inclusive; every other id
    /// gives false.
    /// </summary>
    internal static bool is_it_JJ_player(long playerId) // this is our player's id. we are special
    {
        if (playerId == 1)
            return true;
        if (playerId == 2)
            return true;
        if (playerId == 52)
            return true;
        if (playerId == 72)
            return true;
        if (playerId == 75)
            return true;
        if (playerId >= 108 && playerId <= 110)
            return true;

        return false;
    }
    #endregion special player id area
} // class
