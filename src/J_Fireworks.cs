using System.Collections;
using UnityEngine;

/// <summary>
/// The fireworks of a finished level: the particle systems under this object.
/// </summary>
public class J_Fireworks : MonoBehaviour
{
    public static J_Fireworks Instance;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Moves the fireworks to pos and fires them for the given seconds; the caller yields on it.
    /// </summary>
    public IEnumerator do_fireworks_coroutine(int seconds, Vector3 pos)
    {
        transform.position = pos;
        ParticleSystem[] fireworks = GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem firework in fireworks)
        {
            firework.gameObject.SetActive(true);
            firework.Play(true);
        }

        yield return new WaitForSeconds(seconds);

        foreach (ParticleSystem firework in fireworks)
        {
            firework.Stop(true);
            firework.gameObject.SetActive(false);
        }
    }
}
