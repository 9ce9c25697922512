/*
 * Runs ChapterValidator on a chapter and keeps the error codes. A chapter is valid when no codes
 * come back, and Show lists the codes by name and activates this menu.
 */
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;

namespace ZNT.LevelEditor
{
	public class ChapterValidatorMenu : MonoBehaviour
	{
		[SerializeField] private ListView errorList;

		public List<ChapterValidator.ErrorCode> ErrorCodes { get; private set; }

		public bool Validate(Chapter chapter, bool show)
		{
			ErrorCodes = ChapterValidator.Validate(chapter);
			if (show)
			{
				Show();
			}
			return ErrorCodes.Count == 0;
		}

		public void Show()
		{
			errorList.Clear();
			foreach (var error in ErrorCodes)
			{
				errorList.Add(error.ToString());
			}
			gameObject.SetActive(true);
		}
	}
}
