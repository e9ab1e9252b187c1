/*
 * Drives a level-select button's visuals: callers pass a star count, a score and a lock flag, and
 * each setter changes only the referenced objects that are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mirelix
{
    public class LevelButton : MonoBehaviour
    {
	    public GameObject LeftStar;
	    public GameObject MiddleStar;
		public GameObject RightStar;
	    public GameObject Lock;
	    public Button   button;
	    public Text     numberText;
        public TMPro.TMP_Text scoreText;
        public GameObject CourseInfoImage;

        internal void SetStars(int num_of_stars)
	    {
		    // Stars light middle first, then left, then right, so two stars shows middle and left.
		    if (LeftStar) LeftStar.SetActive(num_of_stars>1);
		    if (MiddleStar) MiddleStar.SetActive(num_of_stars>0);
		    if (RightStar) RightStar.SetActive(num_of_stars>2);
	    }

	    internal void SetScore(int score)
		{
            if (scoreText == null)
            {
                return;
            }
			// A negative score blanks the text.
			if (score < 0)
				scoreText.text = "";
			else
				scoreText.text = score.ToString();
		}

		internal void SetLock(bool is_locked)
	    {
		    if (Lock) Lock.SetActive(is_locked);
	    }

	    public bool Interactable { get; private set; }
    }
}
