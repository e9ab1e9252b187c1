/*
 * Pushes its own GameObject onto the back history, then switches to the named panel, so going back
 * returns here.
 */
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

public class SwitchPanel : MonoBehaviour {

  public void go_to_panel(string panel_name)
  {
    PanelsManager.m_GoBack_history.Push(this.gameObject);
    PanelsManager.switch_panels(panel_name);
  }

}
