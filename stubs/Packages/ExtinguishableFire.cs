// Stand-in for the particle pack's ExtinguishableFire: no particles are drawn here, so putting it out changes nothing.
using UnityEngine;

public class ExtinguishableFire : MonoBehaviour
{
    public void Extinguish() { }
}
