/// <summary>
/// A door becomes Active only when unlocked, and reports whether it opened.
/// </summary>
public class DoorBehaviour : BaseBehaviour
{
	public InteractableState State;
	public bool Locked;

	public bool Open()
	{
		if (!Locked)
		{
			State = InteractableState.Active;
		}
		return !Locked;
	}
}
