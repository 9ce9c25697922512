/// <summary>
/// A level's identifier and name, as read from a level XML file.
/// </summary>
public class Level
{
	public ulong Id;
	public string Name;
}
