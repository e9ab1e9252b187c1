using UnityEngine;

/// <summary>
/// Handles what will happen when the free game will be completed.
/// </summary>
public class FreeGameCompleted : MonoBehaviour
{
    /// <summary>
    /// Every OnEnable will play a sound
    /// </summary>
    void OnEnable()
    {
        //play the music
        J_sound_manager.play_sound("Real Pianos - Journey", true, 0);
    }
}
