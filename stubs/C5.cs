// Stand-in for C5, the generic collection library: its HashSet hands on to the framework's.
namespace C5
{
	public class HashSet<T> : System.Collections.Generic.HashSet<T>
	{
	}
}
