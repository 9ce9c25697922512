/*
 * Groups a chapter's levels, in list order, under shared localizable texts and two display flags.
 */
using System.Collections.Generic;

public class ChapterLevelContainer
{
	public LocalizableString Title;
	public LocalizableString Objective;
	public LocalizableString ChallengeTitle;
	public LocalizableString Challenge;
	public bool ShowControls;
	public bool ShowMutationChart;
	public List<ChapterLevel> Levels = new List<ChapterLevel>();
}
