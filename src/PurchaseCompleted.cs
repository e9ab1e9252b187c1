/*
 * Each time the object is enabled, queues two named sounds for the sound manager to play one after
 * another.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseCompleted : MonoBehaviour
{
    public void OnEnable()
    {
        var mgr = J_sound_manager.Instance;

        List<string> sounds = new List<string>();

        sounds.Add("New-high-score-sound-effect");
        sounds.Add("Piano playing music 1");

        mgr.play_multiple_sounds_consecutively(sounds);
    }
}
