/// <summary>
/// Holds a single text that starts empty rather than null.
/// </summary>
public class LocalizableString
{
	public string Text = "";
}
