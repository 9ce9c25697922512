// Stand-in for UIWidgets' Spinner and SpinnerFloat: number fields keeping their Value within Min..Max, with the
// onEndEditInt/onEndEditFloat events that the host invokes when the user ends an edit.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
	public abstract class SpinnerBase<T> : Selectable where T : IComparable<T>
	{
		public T Min;
		public T Max;
		private T value;

		public T Value
		{
			get { return value; }
			set { this.value = value.CompareTo(Min) < 0 ? Min : value.CompareTo(Max) > 0 ? Max : value; }
		}
	}

	public class Spinner : SpinnerBase<int>
	{
		public readonly UnityEvent<int> onEndEditInt = new UnityEvent<int>();

		public Spinner()
		{
			Min = int.MinValue;
			Max = int.MaxValue;
		}
	}

	public class SpinnerFloat : SpinnerBase<float>
	{
		public readonly UnityEvent<float> onEndEditFloat = new UnityEvent<float>();

		public SpinnerFloat()
		{
			Min = float.MinValue;
			Max = float.MaxValue;
		}
	}
}
