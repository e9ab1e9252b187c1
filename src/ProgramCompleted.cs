/*
 * When the panel becomes active, plays a sound and, if a current product exists, shows its title
 * in the name text.
 */
using Assets.Code;
using TMPro;
using UnityEngine;

public class ProgramCompleted : MonoBehaviour
{
    [SerializeField] TMP_Text m_program_finished_text;
    [SerializeField] TMP_Text m_program_name;

    private void OnEnable()
    {
        J_sound_manager.play_sound("Real Pianos - Journey", true);
        if(GameDataManager.m_product!=null)
        {
            m_program_name.text = GameDataManager.m_product.Title;
        }
    }
}
