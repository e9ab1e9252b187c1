/*
 * Forwards a scene index to the shared SceneLoader, doing nothing when no instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mirelix
{
    public class LoadScene : MonoBehaviour
    {
        public void Load(int number)
        {
            if (SceneLoader.Instance)
            {
                SceneLoader.Instance.LoadScene(number);
            }
        }
    }
}
