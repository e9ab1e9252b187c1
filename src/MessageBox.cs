/*
 * Drives a single on-screen message box through static calls that reach the scene's component via
 * Instance, which Awake sets. Each Show variant converts title and text with
 * make_string_in_user_note_naming, picks which buttons in m_ok_buttons are visible by their
 * GameObject names, and chooses either the plain body text or the image-plus-text layout. It then
 * activates the box and stores the callbacks. The button handlers hide the box and call the stored
 * callback with its stored int. A stored sequence of messages is paged by using those callbacks to
 * call back into the Show methods with the next or previous page.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using Assets.Code;


public class MessageBox : MonoBehaviour
{
  /// <summary>
  /// Set in Awake; every static Show method reads it, so the component must have awoken before any
  /// of them is called.
  /// </summary>
  public static MessageBox Instance;

  public TMP_Text m_title; 
  /// <summary>
  /// Body text for plain boxes; image boxes hide it and use m_text2, so only one of the two is
  /// visible at a time.
  /// </summary>
  public TMP_Text m_body;
  public TMP_Text m_text2;

  [SerializeField]
  List<GameObject> m_image_list;

  /// <summary>
  /// Callbacks and the int each one receives are stored per box and overwritten by the next Show
  /// call; the Show variants assign only the fields for the buttons they use.
  /// </summary>
  System.Action<int>   m_ok_func;
  int m_ok_func_int_param = -1;
  System.Action        m_cancel_func;
  System.Action<int>   m_button1_func;
  int m_button1_int_param = -1;
  System.Action<int>   m_button2_func;
  int m_button2_int_param = -1;

  /// <summary>
  /// Buttons are told apart only by GameObject name: "Button_OK", "Button_Play", "Button1" and
  /// "Button2" are the names this code looks up.
  /// </summary>
  public List<GameObject> m_ok_buttons;

  void Awake()
  {
    Instance = this;
  }

  /// <summary>
  /// Every button whose name differs is deactivated, so if no name matches, the box ends up with no
  /// visible button. A null button_text leaves the label on the child "Text_OK" unchanged.
  /// </summary>
  static void Set_one_active_button(string ok_button_name, string button_text)
  {
    // iterate the buttons and enable only the one that is ok_button_name (a PC/Mobile version)

    foreach (GameObject go_button in Instance.m_ok_buttons)
    {
      if (go_button.name == ok_button_name)
      {
        go_button.SetActive(true);
        if (button_text != null)
        {
          JUtilities.set_GameObject_son_text(go_button, "Text_OK", button_text);
        }
      }
      else
      {
        go_button.SetActive(false);
      }
    }
  }

  static void disable_all_buttons()
  {
    foreach (GameObject go_button in Instance.m_ok_buttons)
    {
      go_button.SetActive(false);
    }
  }

  /// <summary>
  /// Returns the first button with a matching name, or null when none matches; callers log and skip
  /// on null.
  /// </summary>
  static GameObject get_button(string button_name)
  {
    foreach (GameObject go_button in Instance.m_ok_buttons)
    {
      if (go_button.name == button_name)
      {
        return go_button;
      }
    }
    return null;
  }

  static void set_button_text(string button_name, string button_text)
  {
    GameObject button = MessageBox.get_button(button_name);
    if (button == null)
    {
      JLogger.Instance.JDebug_Error("set_button_text() didnt find button " + button_name, null, JLogger.WarningLevel.L3_Important);
      return;
    }
    JUtilities.set_GameObject_son_text(button, "Text_OK", button_text);
  }

  static void Set_active_button(string button_name, bool is_active)
  {
    GameObject button = MessageBox.get_button(button_name);
    if (button == null)
    {
      JLogger.Instance.JDebug_Error("Set_active_OK_button() didnt find button " + button_name, null, JLogger.WarningLevel.L3_Important);
      return;
    }
    button.SetActive(is_active);
  }

  static public void Show(string title, string text, Action<int> ok_func = null, int ok_function_param = 0, Action cancel_func = null)
  {
    Show(title, text, null, null, ok_func, ok_function_param, cancel_func);
  }

  /// <summary>
  /// Defaults are filled in here rather than in the signature so the two-string overload can pass
  /// nulls: a null name becomes "Button_OK" and a null label becomes "OK".
  /// </summary>
  static public void Show(string title, string text, string ok_button_name, string button_text, Action<int> ok_func = null, int ok_function_param = 0, Action cancel_func = null)
  {
    if (Instance == null)
    {
      JLogger.Instance.JDebug_Error("Show() MessageBox.Instance is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    title = GameDataManager.make_string_in_user_note_naming(title);
    text = GameDataManager.make_string_in_user_note_naming(text);

    if (ok_button_name == null)
      ok_button_name = "Button_OK";
    if (button_text == null)
      button_text = "OK";
    // Image and second text are switched off because the same box may still show them from an
    // earlier Show_image_MsgBox call.
    Set_one_active_button(ok_button_name, button_text);
    //disable all images
    Instance.show_image(null);
    Instance.m_text2.gameObject.SetActive(false);
    Instance.m_body.gameObject.SetActive(true);

    Instance.m_title.text        = title;
    Instance.m_body.text         = text;
    Instance.gameObject.SetActive(true);
    Instance.m_ok_func           = ok_func;
    Instance.m_ok_func_int_param = ok_function_param;
    Instance.m_cancel_func       = cancel_func;
  }



  // show multiple messages in a sequence
  static string[] m_sequence_message_titles = null;
  /// <summary>
  /// Sequence state is static and survives closing the box; m_sequence_message_index is -1 before
  /// the first page and is advanced by one on each call to sequence_message_next_internal.
  /// </summary>
  static string[] m_sequence_message_text = null;
  static int m_sequence_message_index = -1;
  static Action<int> m_sequence_message_done_func = null;
  static int m_sequence_message_done_function_param = 0;

  static Action m_sequence_message_cancel_func = null;


  /// <summary>
  /// After a page is shown, it replays the box's grow-in animation from scale 0 to 1 over 0.4
  /// seconds and plays a whoosh. Nothing is animated when the internal step returns false.
  /// </summary>
  static void sequence_message_next(int a = 0) //must have int as param because of function pointer type!!
  {
    if (sequence_message_next_internal(0) == false)
      return;

    //play animation
    Instance.animate_messageBox(0.4f, 1f, 0);
    J_sound_manager.play_sound("woosh");
  }
  /// <summary>
  /// Returns false without showing anything when no valid sequence is stored. Otherwise it advances
  /// the index and picks the page's buttons by position.
  /// </summary>
  static bool sequence_message_next_internal(int a = 0) //must have int as param because of function pointer type!!
  {
    //increase the index.
    //if 1 element then == done

    //if we are at the beginning then << next >>
    //if we are in the end then           << prev           Done >>
    //if we are in the middle then        << prev      Next >>

    if (m_sequence_message_titles == null || m_sequence_message_text == null)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() titles==null || texts==null", null, JLogger.WarningLevel.L3_Important);
      return false;
    }

    if (m_sequence_message_titles.Length == 0 || m_sequence_message_text.Length == 0)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() titles.Length==0 || (texts.Length==0)", null, JLogger.WarningLevel.L3_Important);
      return false;
    }

    if (m_sequence_message_titles.Length != m_sequence_message_text.Length)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() title.Length!=text.Length", null, JLogger.WarningLevel.L3_Important);
      return false;
    }

    //increase the index.
    m_sequence_message_index++;
    // This branch resets the sequence and reports it done through the done callback.
    if (m_sequence_message_index >= m_sequence_message_titles.Length)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() m_sequence_message_index>=m_sequence_message_titles.Length. Should never happen", null, JLogger.WarningLevel.L3_Important);
      m_sequence_message_index = -1;
      if (m_sequence_message_done_func != null)
        m_sequence_message_done_func(m_sequence_message_done_function_param);
      return false;
    }

    // The suffix gives the page position to the user; for the second of three pages the title gets
    // "  - 2/3".
    string message_index_for_user = string.Format("  - {0}/{1}", m_sequence_message_index + 1, m_sequence_message_titles.Length);

    // A single page resets the index to -1 so the next Show_sequence_of_messages starts over; its
    // only button runs the done callback directly.
    if (m_sequence_message_titles.Length == 1)
    {
      //show one message (with cancel optionallly)
      m_sequence_message_index = -1;
      Show(m_sequence_message_titles[0] + message_index_for_user, m_sequence_message_text[0],
            "Button_Play", "OK",
            m_sequence_message_done_func, m_sequence_message_done_function_param, m_sequence_message_cancel_func);
      return true;
    }

    //see how many elements we have
    if (m_sequence_message_index == 0)
    {
      //beginning - show << next >> button
      Show(m_sequence_message_titles[0] + message_index_for_user, m_sequence_message_text[0],
            //show only "next" button
            "Button_Play", "Next", sequence_message_next, 0, m_sequence_message_cancel_func);
      // The first of several pages shows "Button_Play" labeled "Next", wired back to
      // sequence_message_next to advance.
      return true;
    }

    // On the last page, Button1 goes back and Button2 labeled "Done" runs the done callback with
    // its stored int.
    if (m_sequence_message_index == m_sequence_message_titles.Length - 1)
    {
      //end - show prev, done << >> buttons
      Show2Btns(m_sequence_message_titles[m_sequence_message_index] + message_index_for_user, m_sequence_message_text[m_sequence_message_index],
            "Prev", "Done", sequence_message_prev, 0,
            m_sequence_message_cancel_func, m_sequence_message_done_func, m_sequence_message_done_function_param);
      return true;
    }

    //middle - << prev   |    next >> buttons)
    Show2Btns(m_sequence_message_titles[m_sequence_message_index] + message_index_for_user, m_sequence_message_text[m_sequence_message_index],
          "Prev", "Next", sequence_message_prev, 0,
            m_sequence_message_cancel_func, sequence_message_next, 0);
    // On a middle page, Button2 wires back to sequence_message_next; both buttons pass 0 because
    // the paging methods ignore their int.
    return true;
  }
  static void sequence_message_prev(int a)  //must have int as param because of function pointer type!!
  {
    // The index goes back two because sequence_message_next adds one: with three pages at index 2,
    // it becomes 0 and then 1, the middle page.
    m_sequence_message_index -= 2;
    // Any index at or below -2 is reset to -1, so the following step shows the first page.
    if (m_sequence_message_index <= -2)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() m_sequence_message_index<=-2. Should never happen", null, JLogger.WarningLevel.L3_Important);
      m_sequence_message_index = -1;
    }
    sequence_message_next();
  }
  /// <summary>
  /// Restarts at the first page; the titles and texts must have been stored by
  /// store_sequence_of_messages, otherwise the internal step logs and nothing is shown.
  /// </summary>
  static public void Show_sequence_of_messages()
  {
    m_sequence_message_index = -1;
    sequence_message_next();
  }
  /// <summary>
  /// On invalid input it logs and returns before assigning anything, so any previously stored
  /// sequence and callbacks stay in place.
  /// </summary>
  static public void store_sequence_of_messages(string[] titles, string[] texts, 
    Action<int> done_func = null, int done_function_param = 0, Action cancel_func = null)
  {
    if (titles == null || texts == null)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() titles==null || texts==null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    if (titles.Length == 0 || texts.Length == 0)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() titles.Length==0 || (texts.Length==0)", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    if (titles.Length != texts.Length)
    {
      JLogger.Instance.JDebug_Error("Show_sequence_of_messages() title.Length!=text.Length", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    m_sequence_message_titles = titles;
    m_sequence_message_text   = texts;
    m_sequence_message_index  = -1;

    m_sequence_message_done_func = done_func;
    m_sequence_message_done_function_param = done_function_param;
    
    m_sequence_message_cancel_func = cancel_func;
  }


  /// <summary>
  /// In the parameter order, cancel_func comes before button2_func, so callers wanting a
  /// second-button action must pass a cancel value first, even null.
  /// </summary>
  static public void Show2Btns(string title, string text, 
    string button1_text, string button2_text,
    Action<int> button1_func, int button1_function_param = 0, Action cancel_func = null,
    Action<int> button2_func = null, int button2_function_param = 0)
  {

    if (Instance == null)
    {
      JLogger.Instance.JDebug_Error("Show() MessageBox.Instance is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    title = GameDataManager.make_string_in_user_note_naming(title);
    text = GameDataManager.make_string_in_user_note_naming(text);

    //disable all buttons, then enable buttons 1,2
    disable_all_buttons();
    // Both buttons are enabled before their labels are set; set_button_text logs and skips when a
    // name has no matching button.
    Set_active_button("Button1", true);
    Set_active_button("Button2", true);

    Instance.m_title.text         = title;
    Instance.m_body.text          = text;
    Instance.gameObject.SetActive(true);
    Instance.m_button1_func       = button1_func;
    Instance.m_button2_func       = button2_func;
    Instance.m_button1_int_param  = button1_function_param;
    Instance.m_button2_int_param  = button2_function_param;
    Instance.m_cancel_func        = cancel_func;
    set_button_text("Button1", button1_text);
    set_button_text("Button2", button2_text);

    //disable images
    Instance.show_image(null);
    // The image layout is cleared here in the same way as in Show.
    Instance.m_text2.gameObject.SetActive(false);
    Instance.m_body.gameObject.SetActive(true);
  }

  /// <summary>
  /// The default strings apply when a MIDI keyboard is connected. Without one, mobile and PC get
  /// their own instructions. The first string goes in Show_image_MsgBox's title parameter and the
  /// second in its text parameter.
  /// </summary>
  static public void ShowPressMiddleC_MsgBox()
  {
    string message_text = "Press middle @@C on your piano keyboard";
    string message_title = "To play in a higher/lower octave press @@C5/@@C3 etc";
    if (LeftPanel.is_midi_connected() == false)
    {
      if (JUtilities.is_mobile_platform())
      {
        message_text = "To start touch the @@C key on the piano car";
        message_title = "Piano Keyboard is Not Connected 😮";
      }
      else
      {
        message_text = "To start press the A key";
        message_title = "• No piano keyboard detected.\n• Using PC keyboard.\n• Press A to start";
      }
    }
    // Passing null as the button name makes Show_image_MsgBox hide every button on this box.
    Show_image_MsgBox(message_text, message_title, "MsgBox_Press_middle_C_Image", null);
  }

  // show image next to the message. Show buttons with OK as default
  static public void Show_image_MsgBox(string title, string text, string image_name,
    string ok_button_name = "Button_OK", string button_text = "OK",
    Action<int> ok_func = null, int ok_function_param = 0, Action cancel_func = null

    )
  {
    // This layout hides m_body, writes the text into m_text2, and shows only the image whose
    // GameObject name equals image_name.
    if (Instance == null)
    {
      JLogger.Instance.JDebug_Error("Show() MessageBox.Instance is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    title = GameDataManager.make_string_in_user_note_naming(title);
    text = GameDataManager.make_string_in_user_note_naming(text);

    // A null button name hides all buttons; otherwise only the named one is shown, keeping its
    // current label when button_text is null.
    if (ok_button_name == null)
    {
      //disable all buttons
      disable_all_buttons();
    }
    else
    {
      Set_one_active_button(ok_button_name, button_text);
    }

    Instance.m_title.text        = title;
    Instance.m_body.gameObject.SetActive(false);

    Instance.m_text2.text        = text;
    Instance.gameObject.SetActive(true);
    Instance.m_ok_func           = ok_func;
    Instance.m_ok_func_int_param = ok_function_param;
    Instance.m_cancel_func       = cancel_func;

    Instance.show_image(image_name);
    Instance.m_text2.gameObject.SetActive(true);
  }


  public void OK_was_pressed()
  {
    J_sound_manager.play_sound("Simple Click Sound 5");

    // The box is hidden before the callback runs, so a callback that shows a new message, as the
    // sequence paging does, leaves the new message visible.
    gameObject.SetActive(false);
    if (m_ok_func != null)
      m_ok_func(m_ok_func_int_param);
  }

  public void Button1_was_pressed()
  {
    J_sound_manager.play_sound("Simple Click Sound 5");

    // Same order as OK: hide first, then call, so paging from Button1 or Button2 can reopen the
    // box.
    gameObject.SetActive(false);
    if (m_button1_func != null)
      m_button1_func(m_button1_int_param);
  }

  public void Button2_was_pressed()
  {
    J_sound_manager.play_sound("Simple Click Sound 5");
    gameObject.SetActive(false);
    if (m_button2_func != null)
      m_button2_func(m_button2_int_param);
  }




  public void cancel_was_pressed()
  {
    J_sound_manager.play_sound("Simple Click Sound 5");

    // Unlike the other handlers, the callback runs before the box is hidden, so anything the
    // cancel callback shows on this box is hidden right after.
    if (m_cancel_func != null)
      m_cancel_func();

    gameObject.SetActive(false);
  }

  static public void close_messageBox()
  {
    if (Instance == null)
    {
      JLogger.Instance.JDebug_Error("close_messageBox() MessageBox.Instance is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    Instance.gameObject.SetActive(false);
  }

  /// <summary>
  /// The box is activated first because Unity cannot start a coroutine on an inactive GameObject;
  /// the coroutine scales it from zero to end_scale.
  /// </summary>
  public void animate_messageBox(float duration_in_seconds = 0.5f, float end_scale = 1.5f, int num_of_360_spins = 0)
  {
    gameObject.SetActive(true);
    StartCoroutine(
      JUtilities.animate_object_zero_to_endScale(gameObject, duration_in_seconds, end_scale, num_of_360_spins)
      );
  }

  public bool is_MessageBox_shown()
  {
    // Uses activeSelf, the box's own flag, so it can report true even when a parent object is
    // inactive.
    return gameObject.activeSelf;
  }

  /// <summary>
  /// A null name turns every image off; a name that matches no image also leaves all of them off.
  /// An empty or null list logs and leaves the images as they were.
  /// </summary>
  void show_image(string image_name)
  {
    // check and show image from the list 
    if (m_image_list == null || m_image_list.Count == 0)
    {
      JLogger.Instance.JDebug_Error("show_image() m_image_list is null or empty", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    if (image_name == null)
    {
      foreach (GameObject image in m_image_list)
      {
        image.SetActive(false);
      }
      return;
    }

    foreach (GameObject image in m_image_list)
    {
      if (image.name == image_name)
      {
        image.SetActive(true);
      }
      else
      {
        image.SetActive(false);
      }
    }
  }
}
