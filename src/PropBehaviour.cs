/// <summary>
/// Derives from BaseBehaviour and adds no members of its own.
/// </summary>
public class PropBehaviour : BaseBehaviour
{
}
