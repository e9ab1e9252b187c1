using System.Collections;
using UnityEngine;

/// <summary>
/// The EpicVictory screen. LevelManager.switch_to_EpicVictory sets the statics and then shows the
/// screen; this shows the chosen background effect, star effect and star image, pops in one star
/// for each star won, and hides the effects when car raises m_exit_flag[0].
/// </summary>
public class vfxController : MonoBehaviour
{
    public static int m_number_of_stars;
    public static int currentBgFx;
    public static int currentStarFx;
    public static int currentStarImage;

    /// <summary>
    /// An array, so the flag is shared by reference; false while the screen is on.
    /// </summary>
    public static bool[] m_exit_flag = new bool[1];

    // One of each is shown, chosen by the indexes above.
    [SerializeField] GameObject[] m_bg_fx = new GameObject[0];
    [SerializeField] GameObject[] m_star_fx = new GameObject[0];
    [SerializeField] GameObject[] m_star_images = new GameObject[0];
    // Star i shows when i < m_number_of_stars.
    [SerializeField] GameObject[] m_stars = new GameObject[0];

    void OnEnable()
    {
        StartCoroutine(show_victory());
    }

    IEnumerator show_victory()
    {
        show_only(m_bg_fx, currentBgFx);
        show_only(m_star_fx, currentStarFx);
        show_only(m_star_images, currentStarImage);
        show_only(m_stars, -1);
        for (int i = 0; i < m_stars.Length && i < m_number_of_stars; i++)
        {
            m_stars[i].SetActive(true);
            yield return JUtilities.animate_object_zero_to_endScale(m_stars[i], 0.5f, 1f);
        }

        yield return new WaitUntil(() => m_exit_flag[0]);

        show_only(m_bg_fx, -1);
        show_only(m_star_fx, -1);
        show_only(m_star_images, -1);
        show_only(m_stars, -1);
    }

    static void show_only(GameObject[] gobjs, int index)
    {
        for (int i = 0; i < gobjs.Length; i++)
            gobjs[i].SetActive(i == index);
    }
}
