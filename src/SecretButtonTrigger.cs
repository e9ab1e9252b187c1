using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles the on-screen log after the button is clicked enough times within a short time window.
/// </summary>
public class SecretButtonTrigger : MonoBehaviour
{
    [Tooltip("How many clicks are required to trigger the event.")]
    [SerializeField] private int m_clicksRequired = 3;

    [Tooltip("The time window in seconds in which the clicks must occur.")]
    [SerializeField] private float m_timeWindow = 2f;

    private Queue<float> m_clickTimestamps_queue = new Queue<float>();


        // This method is called by the button's OnClick() event
    public void OnSecretButtonClick()
    {
        float currentTime = Time.time;
        // Timestamps are kept in click order, so the oldest is always at the front and pruning can
        // stop at the first one inside the window.
        m_clickTimestamps_queue.Enqueue(currentTime); // Record the time of the current click

        // Remove timestamps that are older than our time window
        while (m_clickTimestamps_queue.Count > 0 &&
            (currentTime - m_clickTimestamps_queue.Peek()) > m_timeWindow)
        {
            m_clickTimestamps_queue.Dequeue();
        }

        // Check if we have enough clicks within the window
        if (m_clickTimestamps_queue.Count >= m_clicksRequired)
        {
            Debug.Log("Secret trigger activated!");
            ConsoleToGUI.Instance.toggle_log();
            // Clearing means a fourth quick click starts a new count rather than toggling the log
            // again.
            m_clickTimestamps_queue.Clear(); // Reset the counter
        }
    }
}
