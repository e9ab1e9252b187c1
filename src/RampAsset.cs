/*
 * An asset-menu object that holds a gradient and build options, with size set to 16 by default.
 */
using UnityEngine;

[CreateAssetMenu]
public class RampAsset : ScriptableObject
{
	public bool up = false;
	public Gradient gradient = new Gradient();
	public int size = 16;
    public bool overwriteExisting = true;
}
