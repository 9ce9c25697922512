/*
 * Binds an input field to a LocalizableString's Text and creates the string in the caller's field
 * when it is null. Each edit is reported through onChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZNT.LevelEditor
{
	public class LocalizableStringMenu : MonoBehaviour
	{
		[SerializeField] private InputField inputField;

		public void Bind(ref LocalizableString field, Action onChanged)
		{
			if (field == null)
			{
				field = new LocalizableString();
			}
			// A lambda cannot capture a ref parameter, so it holds this local reference instead.
			var bound = field;
			// Old listeners are removed before the text is loaded, so loading fires no earlier
			// binding's callback.
			inputField.onValueChanged.RemoveAllListeners();
			inputField.text = bound.Text;
			inputField.onValueChanged.AddListener(text =>
			{
				bound.Text = text;
				onChanged();
			});
		}

		public void Unbind()
		{
			inputField.onValueChanged.RemoveAllListeners();
			inputField.text = "";
		}
	}
}
