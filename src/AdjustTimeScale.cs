/*
 * Lets the mouse wheel change game speed in steps of 0.1, raising it only while below 1 and
 * lowering it only while at least 0.2, and keeps the physics step in proportion. When this object
 * has a TextMeshProUGUI, it also shows the rounded value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class AdjustTimeScale : MonoBehaviour
{
    TextMeshProUGUI textMesh;

    // Use this for initialization
    void Start()
    {
        // May stay null when there is no such component, so both text updates check it first.
        textMesh = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
        {
            if (Time.timeScale < 1)
                Time.timeScale += 0.1f;
            // This runs even when the scale did not change. Tying the fixed step to the scale
            // keeps physics steps per real second constant: at scale 0.5 the step is 0.01, still
            // 50 steps per real second.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            if (textMesh != null)
            {
              textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2);
            }
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
        {
            // A value under 0.2 is not lowered, so the floor is about 0.1.
            if (Time.timeScale >= 0.2f)
                Time.timeScale -= 0.1f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + System.Math.Round(Time.timeScale, 2);
            }
        }
    }

    /// <summary>
    /// Puts both values back to 1 and to 0.02, the base that Update multiplies by.
    /// </summary>
    void OnApplicationQuit()
    {
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }
}
