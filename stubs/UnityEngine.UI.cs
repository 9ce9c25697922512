// Stand-in for UnityEngine.UI, Unity's UI widgets, and UnityEngine.Events. Widgets keep their values and fire their
// events as Unity does: setting a new value invokes onValueChanged; onClick.Invoke() is a click.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke()
		{
			foreach (var listener in listeners.ToArray())
			{
				listener();
			}
		}
	}

	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (var listener in listeners.ToArray())
			{
				listener(arg0);
			}
		}
	}

	public class UnityEvent<T0, T1>
	{
		private readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

		public void AddListener(UnityAction<T0, T1> call)
		{
			listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (var listener in listeners.ToArray())
			{
				listener(arg0, arg1);
			}
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public readonly UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Selectable
	{
		public readonly UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		private bool value;

		public bool isOn
		{
			get { return value; }
			set
			{
				if (this.value != value)
				{
					this.value = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class InputField : Selectable
	{
		public readonly UnityEvent<string> onValueChanged = new UnityEvent<string>();
		private string value = "";

		public string text
		{
			get { return value; }
			set
			{
				if (this.value != (value ?? ""))
				{
					this.value = value ?? "";
					onValueChanged.Invoke(this.value);
				}
			}
		}
	}

	public class Slider : Selectable
	{
		public readonly UnityEvent<float> onValueChanged = new UnityEvent<float>();
		private float current;

		public float value
		{
			get { return current; }
			set
			{
				// Unity's Slider clamps to minValue and maxValue (0 and 1 by default) and may
				// round to whole numbers; this stub stores any value.
				if (current != value)
				{
					current = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class Dropdown : Selectable
	{
		public readonly UnityEvent<int> onValueChanged = new UnityEvent<int>();
		public List<OptionData> options = new List<OptionData>();
		public Text captionText;
		private int current;

		public int value
		{
			get { return current; }
			set
			{
				// Unity's Dropdown clamps the value to the option indexes, ignores it when there
				// are no options and refreshes captionText. This stub does none of these and fires
				// for any new value.
				if (current != value)
				{
					current = value;
					onValueChanged.Invoke(value);
				}
			}
		}

		public void AddOptions(List<OptionData> added)
		{
			options.AddRange(added);
		}

		public void AddOptions(List<string> added)
		{
			foreach (var text in added)
			{
				options.Add(new OptionData(text));
			}
		}

		public void ClearOptions()
		{
			options.Clear();
			current = 0;
		}

		public class OptionData
		{
			public string text;

			public OptionData(string text)
			{
				this.text = text;
			}
		}
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class Text : Behaviour
	{
		public string text = "";
	}
}
