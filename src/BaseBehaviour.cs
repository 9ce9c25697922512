/// <summary>
/// A component base that also caches the object's AnimationController in OnCreate, before
/// BaseComponent takes its saved snapshot.
/// </summary>
public class BaseBehaviour : BaseComponent
{
	public AnimationController AnimationController { get; private set; }

	protected override void OnCreate()
	{
		base.OnCreate();
		AnimationController = GetComponent<AnimationController>();
	}
}
