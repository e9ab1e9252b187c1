/*
 * Collects every Unity log message, including ones raised on other threads, into one static
 * newest-first string and draws it in an on-screen text area while a flag is on. OnEnable sets the
 * static instance and registers the handler, and OnDisable removes it. Both Update and the X
 * button flip the flag, which OnGUI checks on each GUI pass.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

// attach this script to a gameObject.
// shows the application log in an on-screen text area. Toggle it with Escape + 0.
public class ConsoleToGUI : MonoBehaviour
{
    private string output;
    private string stack;
    private bool m_log = false;
    private object m_lock = new object();

    static string myLog = "";
    public static ConsoleToGUI Instance;

    void OnEnable()
    {
        Instance = this;
        Application.logMessageReceivedThreaded += Log;
    }

    void OnDisable()
    {
        Application.logMessageReceivedThreaded -= Log;
    }

    public void Update()
    {
        Keyboard keyboard = Keyboard.current;
        // Escape must be held down when 0 is pressed; pressing both in the same frame also
        // toggles.
        if (keyboard != null && keyboard.escapeKey.isPressed && keyboard.digit0Key.wasPressedThisFrame)
        {
            toggle_log();
        }
    }

    public void Log(string logString, string stackTrace, LogType type)
    {
        try
        {
            // The threaded log event can fire from any thread, so updates to the shared log are
            // serialized here.
            lock (m_lock)
            {
                output = logString;
                stack = stackTrace;

                // Each new entry goes in front, so a message's type label ends up in front of the
                // older text after it.
                myLog = output + "\n" + type.ToString() + " - " + myLog;
                // The gap between 5000 and 4000 characters means trimming runs only now and then,
                // and each trim drops the oldest text at the end.
                if (myLog.Length > 5000)
                {
                    myLog = myLog.Substring(0, 4000);
                }
            }
        }

        catch (System.Exception ex)
        {
            // The handler is unsubscribed first so the Debug.Log below does not call it again.
            Application.logMessageReceivedThreaded -= Log;
            Debug.Log($"catch when trying to write to log: {logString} ex={ex}");
            Application.logMessageReceivedThreaded += Log;
        }

    }

    private void OnGUI()
    {
        if (!m_log)
        {
            return;
        }

        GUIStyle gui_style = get_style();
        // get_style sets the size to 14, so the X button uses 28.
        gui_style.fontSize *= 2;
        gui_style.fontStyle = FontStyle.Bold;
        if (GUI.Button(new Rect(100, 80, 40, 40), "X", gui_style))
        {
            toggle_log();
        }

        gui_style.fontStyle = FontStyle.Normal;

        // The result is written back, so edits typed into the area stay in myLog.
        myLog = GUI.TextArea(new Rect(100, 100, Screen.width / 2, Screen.height - 200), myLog, gui_style);

    }

    private GUIStyle get_style()
    {
        GUIStyle gui_style = new GUIStyle(GUI.skin.textArea);
        gui_style.fontSize = 14;
        Font myfont = (Font)Resources.Load("Fonts/comic", typeof(Font));
        gui_style.font = myfont;
        gui_style.normal.textColor = Color.red;
        gui_style.hover.textColor = Color.white;

        return gui_style;
    }

    public void toggle_log()
    {
        m_log = !m_log;
    }
}
