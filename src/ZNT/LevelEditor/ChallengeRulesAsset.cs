/*
 * A ScriptableObject that maps string keys to ChallengeRuleView prefabs; the map starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZNT.LevelEditor
{
	public class ChallengeRulesAsset : ScriptableObject
	{
		public Dictionary<string, ChallengeRuleView> Prefabs = new Dictionary<string, ChallengeRuleView>();
	}
}
