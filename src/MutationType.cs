/// <summary>
/// Names ten kinds of mutation; their values follow declaration order, starting at zero.
/// </summary>
public enum MutationType
{
	Sacrifice,
	Contamination,
	Overlord,
	Crawler,
	Tank,
	Explode,
	Run,
	Jump,
	Scream,
	Spit
}
