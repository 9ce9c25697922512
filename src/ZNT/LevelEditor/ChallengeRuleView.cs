/*
 * Shows a rule's title and wires its remove button to report the rule's runtime type, then destroy
 * this row.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZNT.LevelEditor
{
	public class ChallengeRuleView : MonoBehaviour
	{
		[SerializeField]
		private Text title;
		[SerializeField]
		private Button removeButton;

		public void Bind(ChallengeRule rule, string ruleTitle, Action<Type> onRemove)
		{
			title.text = ruleTitle;
			removeButton.onClick.AddListener(() =>
			{
				onRemove(rule.GetType());
				Destroy(gameObject);
			});
		}
	}
}
