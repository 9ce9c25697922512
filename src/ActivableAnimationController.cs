/// <summary>
/// An animation controller whose SetInactive records the "Inactive" state through the base Play.
/// </summary>
public class ActivableAnimationController : AnimationController
{
	public void SetInactive()
	{
		Play("Inactive");
	}
}
