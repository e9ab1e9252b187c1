using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// The 3D piano on the car: the synth GameObject whose children hold the PianoKeys.
	/// </summary>
	public class SuperSynthExample : MonoBehaviour
	{
		/// <summary>
		/// Every PianoKey under the synth, inactive ones included, in hierarchy order.
		/// </summary>
		public PianoKey[] get_all_piano_keys()
		{
			return GetComponentsInChildren<PianoKey>(true);
		}
	}
}
