// Stand-in for the Modern UI Pack (Michsky.MUIP): the progress bar and the looping spinner the game holds.
// Nothing is drawn; the values are the state.
using UnityEngine;

namespace Michsky.MUIP
{
    public class ProgressBar : MonoBehaviour
    {
        public float currentPercent;
        public float minValue;
        public float maxValue = 100;
        public bool isOn;
        public bool isLooped;
        public bool addSuffix = true;

        /// Shows the current value; the stand-in draws nothing.
        public void UpdateUI() { }
    }

    /// The spinner the game only shows and hides.
    public class UIManagerProgressBarLoop : MonoBehaviour { }
}
