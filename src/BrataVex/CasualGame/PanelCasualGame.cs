/*
 * Keeps a set of other GameObjects active exactly while this component is enabled, switching each
 * on in OnEnable and off in OnDisable.
 */
using UnityEngine;

namespace BrataVex.CasualGame
{
    public class PanelCasualGame : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the Inspector; when left null, both handlers return without toggling
        /// anything.
        /// </summary>
        [SerializeField]
        private GameObject[] otherPanels;

        public void OnEnable()
        {
            if (otherPanels == null)
            {
                return;
            }
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(true);
            }
        }

        public void OnDisable()
        {
            if (otherPanels == null)
            {
                return;
            }
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(false);
            }
        }
    }
}
