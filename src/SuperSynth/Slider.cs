using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// Represents the entire 3D Slider GameObject prefab, storing references to the corresponding knob and track
	/// </summary>
	public class Slider : MonoBehaviour
	{
		private SliderKnob _knob;
		private SliderTrack _track;
		public SliderKnob GetKnob => _knob;
		public SliderTrack GetTrack => _track;

		/// <summary>
		/// Cached in Awake so knob and track can use these getters from their own Start.
		/// </summary>
		private void Awake()
		{
			_knob = GetComponentInChildren<SliderKnob>();
			_track = GetComponentInChildren<SliderTrack>();
		}
	}
}
