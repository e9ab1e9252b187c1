/*
 * Hides the press-C-and-E hint whenever this component becomes enabled.
 */
using UnityEngine;
using TMPro;
using Assets.Code;

using static LeftPanel;



public class BuyFullVersionPC : MonoBehaviour
{
  private void OnEnable()
  {
    show_press_C_and_E_text(false);
  }



}
