/*
 * A slider knob holds a value clamped to 0..1 and sits on local x between two ends set in Start.
 * SetValue with manualInteraction true flags a user change until a reader calls OnValueRead.
 */
using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// Contains the logic for interacting w/ the 3D slider's knob,
	/// allowing for value manipulation
	/// </summary>
	public class SliderKnob : MonoBehaviour
	{
		private float _value = 0.5f;
		private bool _valueTweaked;
		private Vector3 _localPosMin;
		private Vector3 _localPosMax;

		public float Value => _value;

		public void SetValue(float val, bool manualInteraction)
		{
			_value = Mathf.Clamp01(val);
			transform.localPosition = Vector3.Lerp(_localPosMin, _localPosMax, _value);
			_valueTweaked = manualInteraction;
		}

		public bool WasValueTweaked()
		{
			return _valueTweaked;
		}

		public void OnValueRead()
		{
			_valueTweaked = false;
		}

		void Start()
		{
			Slider slider = transform.parent.parent.GetComponent<Slider>(); // relies on prefab hierarchy

			Vector3 localPos = transform.localPosition;
			float scaleModifier = transform.localScale.x * 0.4f;

			// Each end lies the track collider width times 0.4 times the knob's x scale away from
			// the starting position.
			_localPosMin = localPos - Vector3.right * (slider.GetTrack.ColliderHeight * scaleModifier);
			_localPosMax = localPos + Vector3.right * (slider.GetTrack.ColliderHeight * scaleModifier);

			SetValue(0, false);
		}
	}
}
