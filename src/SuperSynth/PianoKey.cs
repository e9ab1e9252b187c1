using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// One key of the 3D piano on the car, on the key's GameObject under the synth. Its note and
	/// octave are set on the prefab; octave 0 starts at the synth's lowest C.
	/// </summary>
	public class PianoKey : MonoBehaviour
	{
		/// <summary>
		/// Chromatic order from C = 0, as The12NotesEnum and The12NotesEnum_DoReMi, so a note casts
		/// into either. "_sharp" is shown as "#".
		/// </summary>
		public enum Note
		{
			C = 0,
			C_sharp,
			D,
			D_sharp,
			E,
			F,
			F_sharp,
			G,
			G_sharp,
			A,
			A_sharp,
			B
		}

		public Note note;

		public int Octave_0_1_2;

		/// <summary>
		/// The key's number counted from the synth's lowest C: octave × 12 + note, so 0 to 24 on
		/// the 25-key piano. Computed, so it is right before Awake and on copies too.
		/// </summary>
		public int m_key_number => Octave_0_1_2 * 12 + (int)note;
	}
}
