/// <summary>
/// Plain enumerations with no logic: a shield side, kinds of attack, a life state, fight phases and
/// named collider parts, mostly prefixed Brain.
/// </summary>
public enum ShieldPosition
{
	Left,
	Right
}

public enum BrainAttackType
{
	AttackLeftTop,
	AttackRightTop,
	LeftSweep,
	RightSweep,
	FullLeftSweep,
	FullRightSweep,
	CircularAttack,
	AttackLeftCannon,
	AttackRightCannon
}

public enum BrainState
{
	Idle,
	Attacking,
	Inactive,
	Dead
}

public enum BrainPhase
{
	Phase1,
	Phase2,
	Phase3,
	Cutscene
}

public enum BrainCollider
{
	LeftLobe,
	RightLobe,
	LeftShield,
	RightShield
}
