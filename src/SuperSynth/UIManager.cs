using System.Collections.Generic;
using UnityEngine;

namespace SuperSynth
{
	/// <summary>
	/// Keeps the 3D buttons of the synth; each Button3D registers itself in its Start.
	/// </summary>
	public class UIManager : MonoBehaviour
	{
		public static UIManager Instance { get; private set; }

		private readonly List<Button3D> _buttons = new List<Button3D>();

		private void Awake()
		{
			Instance = this;
		}

		public void RegisterButton(Button3D button)
		{
			if (!_buttons.Contains(button))
			{
				_buttons.Add(button);
			}
		}
	}
}
