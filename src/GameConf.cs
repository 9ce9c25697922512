/// <summary>
/// A static holder for one game-wide integer constant.
/// </summary>
public static class GameConf
{
	public const int AdnGain = 10;
}
