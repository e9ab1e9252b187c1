// Stand-in for the particle pack's ExtinguishableFire: a fire that records being put out.
using UnityEngine;

public class ExtinguishableFire : MonoBehaviour
{
    public bool extinguished;
    public void Extinguish() { extinguished = true; }
}
