using Assets.Code;
using UnityEngine;

public class TitlePanelScript : MonoBehaviour
{
    public GameObject m_netflix_panel;
    public GameObject m_characters_panel;

    [SerializeField] GameObject m_press_to_start_text;
    [SerializeField] GameObject m_productKey_popup;
    [SerializeField] GameObject m_productKey_Button;

    [SerializeField] GameObject m_JaldeRix_label;
    [SerializeField] GameObject m_master_the_game_label;
    [SerializeField] GameObject m_master_the_piano_label;

    public void OnEnable()
    {
        // Keeps the device screen awake while on the title screen.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        JAnimateAlphaJob.do_job(m_press_to_start_text, JAnimateAlpha.JAnimEnum.Blink, 1f, true);

        bool fullgame_purchased = LevelManager.is_fullgame_purchased();
        m_productKey_Button.SetActive(!fullgame_purchased); // if fullgame_purchased is true, I hide this button

        LeftPanel.show_press_C_and_E_text();

        // The welcome song comes from remote configuration, with "CanonInD" as the fallback.
        string welcome_song = GameDataManager.GetRemoteConfigurationParameter("WelcomeMusic", "CanonInD");
        J_sound_manager.play_sound(welcome_song, true);

        var animateColor1 = new JAnimateColor(
            Color.red,
            Color.magenta,
            Color.blue,
            Color.cyan,
            Color.green,
            Color.yellow,
            Color.white
        );
        // The three labels cycle colours at 0.3, 0.15 and 0.075, each one twice as fast as the one
        // before.
        JAnimateColorJob.do_job(m_JaldeRix_label, animateColor1, 0.3f);

        var animateColor2 = new JAnimateColor(
            Color.magenta,
            Color.cyan,
            Color.yellow,
            Color.red,
            Color.blue,
            Color.green,
            Color.white
        );
        JAnimateColorJob.do_job(m_master_the_game_label, animateColor2, 0.15f);

        var animateColor3 = new JAnimateColor(
            Color.cyan,
            Color.red,
            Color.green,
            Color.magenta,
            Color.yellow,
            Color.blue,
            Color.white
        );
        JAnimateColorJob.do_job(m_master_the_piano_label, animateColor3, 0.075f);
    }

    void Update()
    {
        if (!LeftPanel.is_WaitKeysPressed_callback_registered(start_button_pressed))
        {
            LeftPanel.wait_for_keys_pressed_event(start_button_pressed, The12NotesEnum.C, The12NotesEnum.E);
        }

        // Announcements wait until no message box is showing. The flag is cleared first so the
        // sequence starts only once.
        if (GameDataManager.m_show_announcements && !MessageBox.Instance.is_MessageBox_shown())
        {
            GameDataManager.m_show_announcements = false;
            MessageBox.Show_sequence_of_messages();
        }
    }

    // This is also the handler of keyboard 12-keys press.
    public void start_button_pressed()
    {
        // Marks the key-chord callback as handled.
        LeftPanel.m_callback_was_called = true;

        // I need to call here, since start_button_pressed() is registered as callback from keyboard 12-keys, but it is not handling the 12-keys itself. So in order to hide the 12-keys text, 
        // until the user is pressing on those it should happen immediatelly - even before the character select is switched.
        
        LeftPanel.show_left_panel(false);

        PanelsManager.switch_panels("Products");
    }

    public void ProductKey_button_pressed()
    {
        m_productKey_popup.SetActive(true);
    }

    void text_was_downloaeded(string text)
    {
        Debug.Log(text);
    }

}
