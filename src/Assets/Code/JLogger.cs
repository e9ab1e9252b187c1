/*
 * Routes game log messages to three places: the Unity console, Unity Analytics custom events and a
 * web server endpoint, each with its own gating. The JDebug_Log and JDebug_Error entry points
 * write to the console, start a coroutine that posts to the server, and pick an analytics method
 * by severity. A server post must pass a per-session cap, a player-id and log-mode filter, an
 * internet check and a per-minute rate limiter for its severity class. Server replies carry
 * configuration that overwrites the static limits. All analytics methods share one session
 * counter, whose default cap of 0 suppresses analytics until that configuration raises it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Newtonsoft.Json;

namespace Assets.Code
{
    /// <summary>
    /// Nearly all state is static, but starting a coroutine needs a live component, so server
    /// logging only works while an instance exists in the scene.
    /// </summary>
    public class JLogger : MonoBehaviour
    {
        /// <summary>
        /// Published in Awake so other code can reach the component that owns the coroutines; the
        /// last instance to awake wins.
        /// </summary>
        public static JLogger Instance;
        /// <summary>
        /// Length cap for analytics event names and parameter values: message text longer than this
        /// is cut to its first 50 characters.
        /// </summary>
        const int MAX_ANALYTICS_EVENT_NAME_SIZE = 50;
        /// <summary>
        /// Gates failure logging in Analytics_send_msg_with_no_parameters and Analytics_send_msg;
        /// the other analytics methods log failures unconditionally.
        /// </summary>
        bool m_write_to_console_analytics_send_failed;
        /// <summary>
        /// Player ids from 1 up to 999 have every level reported to the server, whatever the log
        /// mode.
        /// </summary>
        const int SEND_ALL_LOGS_FOR_PLAYERID_BELOW = 1000;
        /// <summary>
        /// Player ids from 1000 up to 9999 have levels L1 to L3 reported regardless of the log
        /// mode.
        /// </summary>
        const int SEND_ALL_ERRORS_FOR_PLAYERID_BELOW = 10000;

        //Logging parameters that are set from the server
        public static int m_seconds_to_send_system_msg = 60;
        /// <summary>
        /// The default mode reports nothing, so before server configuration arrives only the
        /// player-id rules in should_report_this_warningLevel let messages through.
        /// </summary>
        public static ServerLogMode m_log_mode = ServerLogMode.DontLogToServer;
        public static int m_number_of_errors_per_minute_allowed = 10;
        public static int m_number_of_warning_per_minute_allowed = 10;
        public static int m_number_of_comments_per_minute_allowed = 100;
        public static int m_number_of_msgs_allowed_per_session = 10000;
        /// <summary>
        /// With the default 0, every analytics method returns at its first check until
        /// set_logging_parameters sets a positive value.
        /// </summary>
        public static int m_analytics_num_of_messages_per_session = 0;
        /// <summary>
        /// Counts server log messages started this session; it is also part of the string hashed
        /// into Code, giving each message a distinct value.
        /// </summary>
        static int m_SessionNumOfMsgs_sent = 0; //from server msgs that does not return config
        /// <summary>
        /// Success and failure counts are reported back to the server in the periodic System
        /// message.
        /// </summary>
        static int m_session_msgs_sent_successfully = 0;
        static int m_session_msgs_sent_failed = 0;
        /// <summary>
        /// Shared by all four analytics methods and incremented before the send, so failed or
        /// rejected sends still use up the session quota.
        /// </summary>
        static int m_SessionNumOfAnalyticsMsgs_sent = 0;
        public static bool m_IsActive = true; //true to enable logging

        static TimeSpan m_1minute = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Each queue holds at most the allowed number of recent send times for its severity class;
        /// see pass_per_duration_limit.
        /// </summary>
        static ConcurrentQueue<DateTime> m_ErrorCallsTimes_queue = new ConcurrentQueue<DateTime>(); //the time each player has used this method (to prevent spamming) for errors
        static ConcurrentQueue<DateTime> m_WarningCallsTimes_queue = new ConcurrentQueue<DateTime>(); //the time each player has used this method (to prevent spamming) for warnings
        static ConcurrentQueue<DateTime> m_CommentCallsTimes_queue = new ConcurrentQueue<DateTime>(); //the time each player has used this method (to prevent spamming) for comments (very low number of warning levels)
        /// <summary>
        /// Starts at class load time, so the first System message goes out only once the configured
        /// interval has passed after that.
        /// </summary>
        static DateTime m_last_time_sent_syste_msg = DateTime.UtcNow;

        /// <summary>
        /// Numbered from 1 and ordered from least to most logging; should_report_this_warningLevel
        /// compares modes only for equality.
        /// </summary>
        public enum ServerLogMode { DontLogToServer = 1, LogOnlyErrors, LogOnlyWarningsAndErrors, LogAll } //MUST BE AS IN THE SERVER! changing this also changes the same param in server Server=DataProvider\MyHelper.cs
        /// <summary>
        /// Lower numbers are more severe, and the code relies on this ordering in comparisons such
        /// as &lt;= L2_Severe (fatal or severe) and &lt; L4_Warning (treated as an error).
        /// </summary>
        public enum WarningLevel { L1_Fatal = 1, L2_Severe, L3_Important, L4_Warning, L5_Light, L6_NotImportant, L7_Comment, L8_Debug } //MUST BE AS IN THE SERVER! Server=DataProvider\MyHelper.cs

        void Awake()
        {
            Instance = this;
        }
        /// <summary>
        /// Main entry point: empty or null text is dropped; otherwise the message always goes to
        /// the console and the server path, and to analytics only when send_analitics is true.
        /// </summary>
        public void JDebug_Log(string category, WarningLevel warning_level, string text, bool send_analitics = true)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return;

                WriteToConsole(category, warning_level, text, send_analitics);
                WriteLogToServer(category, warning_level, text);

                if (!send_analitics)
                    return;

                // L1 and L2 go out as a PP2_ERROR event with parameters; lower severities become a
                // parameterless event whose name carries the text.
                if (warning_level <= WarningLevel.L2_Severe)
                    Analytics_send_error_with_params(category, warning_level, text);
                else
                    Analytics_send_msg_with_no_parameters(category, warning_level, text);
            }
            catch (Exception ex)
            {
                Debug.LogError("JDebug_Log2() ex=" + ex);
            }
        }

        /// <summary>
        /// With no category the cut text itself is the event name; otherwise one PP2_ERROR event is
        /// sent whose single parameter uses the category as key and the cut text as value.
        /// </summary>
        public void Analytics_send_msg_with_category_as_key(string category, WarningLevel warning_level, string text)
        {
            try
            {
                if (m_SessionNumOfAnalyticsMsgs_sent >= m_analytics_num_of_messages_per_session)
                    return; //too much traffic, better not send anymore

                //Analytics param value can not be above 50 chars. send diffrent amounts of chars to Firebase & PGS
                string event_name;
                if (text.Length > MAX_ANALYTICS_EVENT_NAME_SIZE)
                    event_name = text.Substring(0, MAX_ANALYTICS_EVENT_NAME_SIZE);
                else
                    event_name = text;

                m_SessionNumOfAnalyticsMsgs_sent++;
                AnalyticsResult analytic_result;
                if (string.IsNullOrEmpty(category))
                    analytic_result = Analytics.CustomEvent(event_name);
                else
                    analytic_result = Analytics.CustomEvent("PP2_ERROR", new System.Collections.Generic.Dictionary<string, object>
                    { { category, event_name } });

                if (analytic_result != AnalyticsResult.Ok)
                    Debug.LogError("Failed to send analitics. Rusult=" + analytic_result);
            }
            catch (Exception ex)
            {
                Debug.LogError("Analytics_send_error() ex=" + ex);
            }
        }

        /// <summary>
        /// Shorthand for an uncategorised L7_Comment message with an explicit analytics choice.
        /// </summary>
        public void JDebug_Log(string text, bool send_analytics)
        {
            JDebug_Log(null, WarningLevel.L7_Comment, text, send_analytics);
        }

        /// <summary>
        /// Analytics is switched on only for L1_Fatal and L2_Severe here, so routine calls reach
        /// only the console and the server.
        /// </summary>
        public void JDebug_Log(string text, string category = null, WarningLevel warning_level = WarningLevel.L7_Comment)
        {
            bool send_analytics = false;
            if (warning_level <= WarningLevel.L2_Severe)
                send_analytics = true;

            JDebug_Log(category, warning_level, text, send_analytics);
        }

        /// <summary>
        /// Unlike JDebug_Log, always marks the console line [SA] and always sends the PP2_ERROR
        /// analytics event, whatever the level passed.
        /// </summary>
        public void JDebug_Error(string category, WarningLevel warning_level, string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return;

                WriteToConsole(category, warning_level, text, true);
                WriteLogToServer(category, warning_level, text);

                Analytics_send_error_with_params(category, warning_level, text);
            }
            catch (Exception ex)
            {
                Debug.LogError("JDebug_Error2() ex=" + ex);
            }
        }

        /// <summary>
        /// Builds the event name from level, category and cut text. Example: category "Shop", level
        /// L3_Important, text "buy failed" gives "L3_Important-Shop: buy failed".
        /// </summary>
        public void Analytics_send_msg_with_no_parameters(string category, WarningLevel warning_level, string text)
        {
            try
            {
                if (m_SessionNumOfAnalyticsMsgs_sent >= m_analytics_num_of_messages_per_session)
                    return; //too much traffic, better not send anymore

                //Analytics param value can not be above 50 chars. send diffrent amounts of chars to Firebase & PGS
                string event_name;
                if (text.Length > MAX_ANALYTICS_EVENT_NAME_SIZE)
                    event_name = text.Substring(0, MAX_ANALYTICS_EVENT_NAME_SIZE);
                else
                    event_name = text;

                if (!string.IsNullOrEmpty(category))
                    event_name = category + ": " + event_name;

                // Enum ToString yields the member name, so levels L1 to L6 get a name prefix such
                // as "L5_Light-", and L7 and L8 get none.
                if (warning_level < WarningLevel.L7_Comment)
                    event_name = warning_level + "-" + event_name; //can not start with a number in PGS

                m_SessionNumOfAnalyticsMsgs_sent++;
                AnalyticsResult analytic_result = Analytics.CustomEvent(event_name);
                if (analytic_result != AnalyticsResult.Ok && m_write_to_console_analytics_send_failed)
                    Debug.LogError(string.Format("Failed to send analitics. AnalyticResult={0} Event name={1}", analytic_result, event_name));

            }
            catch (Exception ex)
            {
                Debug.LogError("Analytics_send_error() ex=" + ex);
            }
        }

        /// <summary>
        /// Sends one PP2_ERROR event with four parameters: category, cut text, the current played
        /// level index and the game stage.
        /// </summary>
        public void Analytics_send_error_with_params(string category, WarningLevel warning_level, string text)
        {
            try
            {
                if (m_SessionNumOfAnalyticsMsgs_sent >= m_analytics_num_of_messages_per_session)
                    return; //too much traffic, better not send anymore

                // A null or empty category is replaced by "NoCategory" so that the Category
                // parameter always has a value.
                if (string.IsNullOrEmpty(category))
                    category = "NoCategory";

                //Analytics param value can not be above 50 chars. send diffrent amounts of chars to Firebase & PGS
                string event_name;
                if (text.Length > MAX_ANALYTICS_EVENT_NAME_SIZE)
                    event_name = text.Substring(0, MAX_ANALYTICS_EVENT_NAME_SIZE);
                else
                    event_name = text;

                // The counter is incremented before the parameter dictionary is built, so an
                // exception from the level or stage lookup still uses up one quota slot; the catch
                // below logs it.
                m_SessionNumOfAnalyticsMsgs_sent++;
                AnalyticsResult analytic_result = Analytics.CustomEvent("PP2_ERROR",
                    new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "Category", category }, //The category is usually like the class.method
                        { "Msg", event_name },
                        { "Level", "L" + GameDataManager.GetSubPlayer().current_played_levelIndex },
                        { "Stage", car.m_game_stage.ToString()}
                    }
                    );

                if (analytic_result != AnalyticsResult.Ok)
                    Debug.LogError(string.Format("Failed to send analitics. Event name=PP2_ERROR category={0} Analytic Rusult={1} msg={2}", 
                        category, analytic_result, event_name));

            }
            catch (Exception ex)
            {
                Debug.LogError("Analytics_send_error() ex=" + ex);
            }
        }

        /// <summary>
        /// keyValues alternates key and value. Example: ("buy", "item", "sword", "price", 5) sends
        /// event "buy" with {item: sword, price: 5}.
        /// </summary>
        public void Analytics_send_msg(string event_name, params object[] keyValues)
        {
            try
            {
                if (m_SessionNumOfAnalyticsMsgs_sent >= m_analytics_num_of_messages_per_session)
                    return; //too much traffic, better not send anymore

                // A null or empty name returns before the quota counter is incremented.
                if (string.IsNullOrEmpty(event_name))
                    return;
                if (event_name.Length > MAX_ANALYTICS_EVENT_NAME_SIZE)
                    event_name = event_name.Substring(0, MAX_ANALYTICS_EVENT_NAME_SIZE); //Analytics param value can not be above 50 chars. send diffrent amounts of chars to Firebase & PGS

                // Counted before the parameter checks, so a call rejected for odd length or a null
                // key still uses up quota.
                m_SessionNumOfAnalyticsMsgs_sent++;
                AnalyticsResult analytic_result;
                if (keyValues == null || keyValues.Length == 0)
                {
                    analytic_result = Analytics.CustomEvent(event_name);
                    if (analytic_result != AnalyticsResult.Ok)
                        Debug.LogError("Failed to send analitics. Event name=" + event_name + " Analytic Rusult=" + analytic_result);
                    return;
                }
                if ((keyValues.Length % 2) != 0)
                {
                    Debug.LogError(string.Format("Analytics_send_msg() params length must be even length={0}", keyValues.Length));
                    return;
                }

                System.Collections.Generic.Dictionary<string, object> paramDic = new System.Collections.Generic.Dictionary<string, object>(keyValues.Length / 2);
                // Keys go through ToString; a repeated key makes Dictionary.Add throw, and the
                // catch below logs it, so no event is sent.
                for (int i = 0; i < keyValues.Length; i += 2)
                {
                    if (keyValues[i] == null)
                    {
                        Debug.LogError(string.Format("Analytics_send_msg() key is null i={0}", i));
                        return;
                    }
                    paramDic.Add(keyValues[i].ToString(), keyValues[i + 1]);
                }

                analytic_result = Analytics.CustomEvent(event_name, paramDic);
                if (analytic_result != AnalyticsResult.Ok && m_write_to_console_analytics_send_failed)
                    Debug.LogError("Failed to send analitics. Event name=" + event_name + " Analytic Rusult=" + analytic_result);
            }
            catch (Exception ex)
            {
                Debug.LogError("Analytics_send_error() ex=" + ex);
            }
        }

        /// <summary>
        /// Convenience overload; defaults to L3_Important, which the console prints as an error.
        /// </summary>
        public void JDebug_Error(string text, string category = null, WarningLevel warning_level = WarningLevel.L3_Important)
        {
            JDebug_Error(category, warning_level, text);
        }

        /// <summary>
        /// Example: category "Net", level L4_Warning, text "timeout", analytics true prints "[SA]
        /// Net:timeout" as a Unity warning.
        /// </summary>
        public static void WriteToConsole(string category, WarningLevel warning_level, string text, bool send_analitics)
        {
            if (!string.IsNullOrEmpty(category))
                text = category + ":" + text;

            text = (send_analitics ? "[SA] " : "[S] ") + text; //we want to see in the console logs that were sent to analytics (to see that we do not overflow the 100 max)

            // L5 to L8 go to Debug.Log, L4 to LogWarning, and L1 to L3 to LogError.
            if (warning_level > WarningLevel.L4_Warning)
                Debug.Log(text);
            else if (warning_level == WarningLevel.L4_Warning)
                Debug.LogWarning(text);
            else
                Debug.LogError(text);
        }

        /// <summary>
        /// Instance method only because StartCoroutine needs a MonoBehaviour; all filtering happens
        /// in the coroutine.
        /// </summary>
        void WriteLogToServer(string category, WarningLevel warning_level, string text)
        {
            try
            {
                if (!JUtilities.check_internet_access())
                    return; //the server call mechanism is only utilized when there is internet

                StartCoroutine(WriteLogToServer_coroutine(category, warning_level, text));
            }
            catch (Exception ex)
            {
                Debug.LogError("WriteLogToServer() ex=" + ex);
            }
        }

        /// <summary>
        /// Public and static so that send_system_msg can run it directly with yield return; for
        /// that reason it repeats the internet check made by WriteLogToServer.
        /// </summary>
        public static IEnumerator WriteLogToServer_coroutine(string category, WarningLevel warning_level, string text)
        {
            // Strict greater-than: sending stops once the counter has gone past the configured
            // per-session number.
            if (m_SessionNumOfMsgs_sent > m_number_of_msgs_allowed_per_session)
                yield break;

            if (!should_report_this_warningLevel(m_log_mode, warning_level, GameDataManager.m_game_data.PlayerId))
                yield break;

            if (!JUtilities.check_internet_access())
                yield break;

            int allowed_calls_per_minute;
            // L1 to L3 share the error queue and limit, L4 uses the warning limit, and L5 to L8
            // share the comment limit.
            ConcurrentQueue<DateTime> callTimes_dic = get_callTimes_dic(warning_level, out allowed_calls_per_minute);
            // A true result means the limit was hit; the message is dropped and a local error is
            // logged instead.
            if (pass_per_duration_limit(m_1minute, allowed_calls_per_minute, callTimes_dic))
            {
                Debug.LogError(string.Format("Rate limiter activated. More than {0} msgs to server per minute. Warning Level={1}", allowed_calls_per_minute, warning_level));
                yield break;
            }

            // Incremented only after every filter has passed, so dropped messages do not advance
            // the session count or change the hashed Code string.
            m_SessionNumOfMsgs_sent++;
            // Hashes player id, session counter, message counter, level and category joined by
            // underscores, tying Code to this exact message.
            ulong Code = JUtilities.create_string_md5_checksum(string.Format("{0}_{1}_{2}_{3}_{4}", GameDataManager.m_game_data.PlayerId, GameDataManager.m_game_data.SessionsCounter, m_SessionNumOfMsgs_sent, warning_level, category));

            long CodeT = (DateTime.UtcNow - new DateTime(2023, 1, 1)).Milliseconds;
            string ClientUsername = System.Environment.UserName;
            string ClientMachine = Environment.MachineName; //The name of the local computer. The value is the same as the NetBIOS name of the computer
            string ClientDomain = LevelManager.get_envDomain_and_version();

            // Sends all fields as alternating name and value pairs to the SendLogMsg endpoint; the
            // two static callbacks update the session counters and apply any returned
            // configuration.
            yield return JUtilities.get_request(LevelManager.m_webserver_url + "/Players/SendLogMsg", msg_sent_successfully, msg_sending_failed,
                        "PlayerId", GameDataManager.m_game_data.PlayerId,
                        "SessionsCounter", GameDataManager.m_game_data.SessionsCounter,
                        "SessionNumOfMsgs", m_SessionNumOfMsgs_sent,
                        "WarningLevel", (int)warning_level,
                        "Category", category,
                        "text", text,
                        "MasterCode", "MASTER_CODE_PLACEHOLDER",
                        "Code", Code,
                        "Codet", CodeT,
                        "ClientUsername", ClientUsername,
                        "ClientMachine", ClientMachine,
                        "ClientDomain", ClientDomain
                        );

            // After each server message, may send the periodic System status message; see
            // send_system_msg.
            yield return send_system_msg(m_seconds_to_send_system_msg);
        }

        /// <summary>
        /// The reply is expected to be JSON for a SendLogMsg_Result; its client_log_configuration,
        /// when present, replaces all static limits, so logging settings follow every successful
        /// post.
        /// </summary>
        static void msg_sent_successfully(string server_reply)
        {
            m_session_msgs_sent_successfully++;
            //reply from server is a json format of the database row inserted
            SendLogMsg_Result server_reply_deserialized = JsonConvert.DeserializeObject<SendLogMsg_Result>(server_reply);
            if (server_reply_deserialized != null)
                set_logging_parameters(server_reply_deserialized.client_log_configuration);
        }
        /// <summary>
        /// Only counts and prints locally; there is no retry.
        /// </summary>
        static void msg_sending_failed(string server_reply)
        {
            m_session_msgs_sent_failed++;
            Debug.Log("failed to send msg to the server. server reply=" + server_reply);
        }

        /// <summary>
        /// Sends an L7 "System" message with the success and failure counts, at most once per
        /// interval; 0 or less turns it off.
        /// </summary>
        static IEnumerator send_system_msg(int seconds_to_send_system_msg) //send msg type system to see that the code is still running
        {
            if (seconds_to_send_system_msg <= 0)
                yield break; //block in case of 0 or less

            DateTime now = DateTime.UtcNow;
            if ((now - m_last_time_sent_syste_msg).TotalSeconds < seconds_to_send_system_msg)
                yield break;

            // Updated before the nested call so that the nested coroutine's own send_system_msg
            // check sees no elapsed time and stops, which prevents recursion.
            m_last_time_sent_syste_msg = now;
            yield return WriteLogToServer_coroutine("System", WarningLevel.L7_Comment, string.Format("session_msgs_sent_successfully={0}, session_msgs_failed={1}",
                m_session_msgs_sent_successfully, m_session_msgs_sent_failed));
        }

        //here we understand if the admin set a reporting level
        static bool should_report_this_warningLevel(ServerLogMode report_mode, WarningLevel warning_level, long playerId)
        {
            // L1 to L3 count as errors for the player-id rules below.
            bool is_error = (warning_level < WarningLevel.L4_Warning);
            // Players with no id (zero or negative) always report errors; other levels fall
            // through to the log mode alone.
            if (playerId <= 0)
            {
                if (is_error) //for players without a playerId only errors are always sent to decrease traffic
                    return true;

                return should_report_this_warningLevel(report_mode, warning_level);
            }

            // Example: id 500 reports everything; id 5000 reports L1 to L3 always and other levels
            // per mode; id 20000 follows the mode only.
            if (playerId < SEND_ALL_LOGS_FOR_PLAYERID_BELOW)
                return true; //always send logs of dev and beta
            else if (playerId < SEND_ALL_ERRORS_FOR_PLAYERID_BELOW && is_error)
                return true; //send errors of all the first players - they can serve for optimisation

            return should_report_this_warningLevel(report_mode, warning_level);
        }
        
        /// <summary>
        /// Mode-only filter. LogOnlyErrors passes L1 to L3, LogOnlyWarningsAndErrors passes L1 to
        /// L4, and LogAll or any other value passes every level.
        /// </summary>
        static bool should_report_this_warningLevel(ServerLogMode report_mode, WarningLevel warning_level)
        {
            if (report_mode == ServerLogMode.DontLogToServer)
                return false;

            if (report_mode == ServerLogMode.LogOnlyErrors && warning_level >= JLogger.WarningLevel.L4_Warning)
                return false;

            if (report_mode == ServerLogMode.LogOnlyWarningsAndErrors && warning_level >= JLogger.WarningLevel.L5_Light)
                return false;

            return true; //all the rest. here require that the client will send warnings and errors - report_mode == ServerLogMode.LogAll
        }
        static ConcurrentQueue<DateTime> get_callTimes_dic(WarningLevel warning_level, out int allowed_calls_per_minute)
        {
            if (warning_level < WarningLevel.L4_Warning)
            {
                allowed_calls_per_minute = m_number_of_errors_per_minute_allowed;
                return m_ErrorCallsTimes_queue;
            }
            else if (warning_level < WarningLevel.L5_Light)
            {
                allowed_calls_per_minute = m_number_of_warning_per_minute_allowed;
                return m_WarningCallsTimes_queue;
            }
            else
            {
                allowed_calls_per_minute = m_number_of_comments_per_minute_allowed;
                return m_CommentCallsTimes_queue;
            }
        }
        /// <summary>
        /// Sliding-window limiter over a bounded queue of call times; returns true when the call
        /// must be blocked. A max of 0 or less turns limiting off.
        /// </summary>
        public static bool pass_per_duration_limit(TimeSpan period_length, int max_per_period, ConcurrentQueue<DateTime> player_calls)
        {
            if (max_per_period <= 0) //not active
                return false;

            DateTime now = DateTime.UtcNow;
            // While the queue holds fewer than max entries, the call is recorded and allowed.
            if (player_calls.Count < max_per_period) //if the queue has space add a new time
            {
                player_calls.Enqueue(now);
                return false;
            }

            if (player_calls.TryPeek(out DateTime oldest)) //the queue is limited. see if oldest time in the queue is still within the limit
            {
                // A full queue whose oldest entry is under one period old means max calls already
                // happened within the window.
                if (now - oldest < period_length) //max_per_period calls in the last minute
                {
                    spread_calls_evenly(player_calls, period_length, max_per_period, now);
                    return true;
                }

                // The oldest entry has left the window, so it is replaced by now and the call is
                // allowed.
                player_calls.TryDequeue(out DateTime _);
                player_calls.Enqueue(now);
                return false;
            }

            return true; //should not reach here
        }

        /// <summary>
        /// After a block, rewrites the queue into evenly spaced times ending at now, so later calls
        /// are allowed one per period/(max-1) instead of in a new burst.
        /// </summary>
        static void spread_calls_evenly(ConcurrentQueue<DateTime> user_calls, TimeSpan period_length, int max_per_period, DateTime now)
        {
            // With max 1 the queue holds one time and simply blocks until it is a full period old.
            if (max_per_period < 2)
                return;

            // Example: 60 seconds and max 10 gives 60/9, about 6.67 seconds; entries run from now
            // minus 60s up to now.
            TimeSpan timespan_per_message = period_length / (max_per_period - 1); //-1 for the last last one which is most recent
            DateTime first = user_calls.ElementAt(0);
            DateTime second = user_calls.ElementAt(1);
            // If the first two entries already have this spacing the queue was spread before, so
            // repeated blocked calls leave it untouched.
            if (second - first == timespan_per_message)
                return; //the user needs to hit here many many times

            user_calls.Clear();
            DateTime current = now - period_length;
            for (int i = 0; i < max_per_period; i++)
            {
                user_calls.Enqueue(current);
                current += timespan_per_message;
            }
        }

        /// <summary>
        /// A null configuration is ignored; otherwise all seven values are overwritten without
        /// checks, so zeros from the server turn off rate limiting, System messages and analytics.
        /// </summary>
        public static void set_logging_parameters(ClientLogConfiguration log_config)
        {
            if (log_config == null)
                return;

            m_seconds_to_send_system_msg = log_config.seconds_to_send_system_msg;
            m_log_mode = log_config.log_mode;
            m_number_of_errors_per_minute_allowed = log_config.number_of_errors_per_minute_allowed;
            m_number_of_warning_per_minute_allowed = log_config.number_of_warning_per_minute_allowed;
            m_number_of_comments_per_minute_allowed = log_config.number_of_comments_per_minute_allowed;
            m_number_of_msgs_allowed_per_session = log_config.number_of_msgs_allowed_per_session;
            m_analytics_num_of_messages_per_session = log_config.analytics_num_of_messages_per_session;
        }
    }
}
