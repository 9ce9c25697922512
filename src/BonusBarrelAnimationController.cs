/// <summary>
/// An animation controller for a bonus barrel, whose Reward records the "Reward" state.
/// </summary>
public class BonusBarrelAnimationController : AnimationController
{
	public void Reward()
	{
		Play("Reward");
	}
}
