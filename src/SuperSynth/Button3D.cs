/*
 * A pressable 3D button: SetDepressed flips the pressed state, fires Callback only on press, and
 * starts or reverses a short slide animation. Update plays that animation by moving child 0
 * between its rest position and a pushed-in position, both cached in Start, which also registers
 * the button with UIManager.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SuperSynth
{
	public class Button3D : MonoBehaviour
	{
		public UnityEvent<Button3D, int> Callback;

		public int CallbackData;

		[System.NonSerialized, HideInInspector]
		public bool ButtonPressSucceeded;

		[System.NonSerialized, HideInInspector]
		public bool DepressedByKeyboard;

		/// <summary>
		/// A value of -1 means no animation is running; Update puts it back to -1 when the timer
		/// runs out.
		/// </summary>
		private float _depressedAnimTimeRemaining = -1f;
		private float _depressedAmount;
		private float _depressAnimDurationSec = 0.07f;

		private bool _depressed;
		private Vector3 _startingLocalPos;
		private Vector3 _depressedLocalPos;

		public void SetDepressed(bool depressed)
		{
			if (_depressed != depressed)
			{
				_depressed = depressed;
				if (depressed)
				{
					Callback?.Invoke(this, CallbackData);
				}

				if (_depressedAnimTimeRemaining == -1f) // for new animations where there isn't one in-progress
				{
					_depressedAnimTimeRemaining = _depressAnimDurationSec;
				}
				else
				{
					// Reverses a running animation from its current point: with 0.03 s left of
					// 0.07, the new run gets 0.04 s, so the button turns back from the same
					// position instead of jumping.
					_depressedAnimTimeRemaining = _depressAnimDurationSec - _depressedAnimTimeRemaining;
				}
				
			}
		}

		public bool IsDepressed => _depressed;

		void Start()
		{
			Transform buttonTransform = transform.GetChild(0); // 0th child is always the button
			_startingLocalPos = buttonTransform.localPosition;
			_depressedLocalPos = _startingLocalPos + buttonTransform.forward * 0.2f;

			UIManager.Instance.RegisterButton(this);
		}

		void Update()
		{
			if (_depressedAnimTimeRemaining > 0f)
			{
				_depressedAnimTimeRemaining -= Time.deltaTime;
				if (_depressedAnimTimeRemaining <= 0f)
				{
					_depressedAnimTimeRemaining = -1f;
					_depressedAmount = _depressed ? 1f : 0f;
				}
				else
				{
					// This is the fraction of time left, so during a press the button moves from
					// rest toward the pushed-in position as the fraction falls from 1 to 0.
					float normalizedT = _depressedAnimTimeRemaining / _depressAnimDurationSec;

					_depressedAmount = _depressed ? normalizedT : 1f - normalizedT;
				}
			}
			Transform buttonTransform = transform.GetChild(0); // 0th child is always the button

			// if reaching either endpoint, snap instead to keep things perfect
			if (_depressedAmount == 0f)
			{
				buttonTransform.localPosition = _startingLocalPos;
			}
			else if (_depressedAmount == 1f)
			{
				buttonTransform.localPosition = _depressedLocalPos;
			}
			else
			{
				buttonTransform.localPosition = Vector3.Lerp(_depressedLocalPos, _startingLocalPos, _depressedAmount);
			}
		}
	}
}
