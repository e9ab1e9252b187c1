/*
 * Serializable data for one showcased effect: its text, its prefab, and where and how to place it.
 */
using UnityEngine;


[System.Serializable]
public class ParticleExamples
{
    public string title;
    [TextArea]
    public string description;
    public bool isWeaponEffect;
    public GameObject particleSystemGO;
    public Vector3 particlePosition;
    public Vector3 particleRotation;
}
