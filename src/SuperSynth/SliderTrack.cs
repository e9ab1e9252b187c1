using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// Represents the 3D slider's track, storing its collider size
	/// and giving access to the corresponding knob
	/// </summary>
	public class SliderTrack : MonoBehaviour
	{
		[HideInInspector]
		public float ColliderHeight;
		private Slider _owningSlider;
		
		public SliderKnob GetCorrespondingKnob => _owningSlider.GetKnob;

		private void Awake()
		{
			_owningSlider = transform.parent.parent.GetComponent<Slider>();
			// Uses the collider's x size. Set in Awake so SliderKnob.Start can read it.
			ColliderHeight = GetComponent<BoxCollider>().size.x;
		}
	}
}
