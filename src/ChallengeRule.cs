/*
 * Rules are marker types with static titles; a Challenge holds two flags and at most one rule per
 * type.
 */
using System;
using System.Collections.Generic;

public abstract class ChallengeRule
{
}

public class KillAllHumansRule : ChallengeRule
{
	public static string GetTitle()
	{
		return "Kill all humans";
	}
}

public class NoMutationRule : ChallengeRule
{
	public static string GetTitle()
	{
		return "No mutation";
	}
}

[Serializable]
public class Challenge
{
	public bool AllowChallengeCompleted;
	public bool AllowChallengeFailed;
	/// <summary>
	/// Keyed by rule type, so Dictionary.Add throws on a second rule of the same type.
	/// </summary>
	public Dictionary<Type, ChallengeRule> Rules = new Dictionary<Type, ChallengeRule>();
}
