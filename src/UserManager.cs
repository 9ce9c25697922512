// The game asks its sign-in platform whether the user is one of its developers. That service is not rebuilt:
// the answer is no, unless a test sets it.
public static class UserManager
{
	/// <summary>
	/// Static, so tests that set it must reset it afterwards.
	/// </summary>
	public static bool IsUserDev;
}
