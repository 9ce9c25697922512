/*
 * Per-level settings component reached through a lazily found singleton: win and lose conditions,
 * spawn limits, camera zoom and bounds, challenge rules and music tracks. FitCameraBoundsToLevel
 * derives bounds from the gameplay tile grid, UpdateCameraPosition keeps the camera icon in step
 * with the stored position, and challenge rules are created by type and stored in Challenge.Rules.
 */
using System;
using UnityEngine;

public class LevelSettings : MonoBehaviour
{
	public bool AllowRiseFromTheDead = true;
	public LevelType LevelType;
	public GravityStyle Gravity;
	public float AmbientLight;
	public float SkyColor;
	public int MaxSpawnedZombies;
	public int MaxSpawnedHumans;
	public bool UseZombiesRemainingConditions;
	public LoseOption OnLoseOption;
	public float LoseTiming;
	public bool UseKillHumansConditions;
	public int KillHumansNeeded;
	public bool UseKillTargetConditions;
	public bool UseZombiesEscapeConditions;
	public EscapeType ZombiesEscapeType;
	public int ZombiesEscapeNeeded;
	public WinConditions WinConditions;
	public bool LoadLevelOnWin;
	public bool LoadLevelOnComplete;
	public float CompleteTiming;
	public bool AllowScrolling;
	public bool AllowZooming;
	public float StartZoom;
	/// <summary>
	/// MinZoom and MaxZoom bound CameraZoom.SetZoom when it is asked to clamp.
	/// </summary>
	public float MinZoom;
	public float MaxZoom;
	public Vector3 CameraPosition;
	public Vector2 CameraBoundsMin;
	public Vector2 CameraBoundsMax;
	public CameraZoom CameraZoom;
	public CameraIcon CameraIcon;
	public Challenge Challenge = new Challenge();
	public MusicPlayer.IngameTrack MusicTrack;
	public AmbiantSoundPlayer.IngameTrack AmbiantTrack;
	[SerializeField]
	private GameObject resizeHandles;

	/// <summary>
	/// Finds the component in the scene or creates an object with one, then caches it.
	/// </summary>
	public static LevelSettings Instance => ComponentSingleton<LevelSettings>.Instance;

	public void ShowResizeHandles(bool show)
	{
		resizeHandles.SetActive(show);
	}

	public void FitCameraBoundsToLevel()
	{
		var tiles = TilesDetection.GameplayTileSystem;
		var corner = tiles.transform.position;
		// The grid's transform is its top-left corner and rows extend downward; e.g. corner (0, 0)
		// with 10 columns and 5 rows of 1 by 1 cells gives bounds from (0, -5) to (10, 0).
		CameraBoundsMin = new Vector2(corner.x, corner.y - tiles.RowCount * tiles.CellSize.y);
		CameraBoundsMax = new Vector2(corner.x + tiles.ColumnCount * tiles.CellSize.x, corner.y);
	}

	public void UpdateCameraPosition(Vector3 position)
	{
		CameraPosition = position;
		CameraIcon.MoveCameraIcon(position);
	}

	public ChallengeRule AddChallengeRule(Type type)
	{
		// type needs a public parameterless constructor and must be a ChallengeRule; Rules.Add
		// throws if that type is already present.
		var rule = (ChallengeRule)Activator.CreateInstance(type);
		Challenge.Rules.Add(type, rule);
		return rule;
	}

	public void RemoveChallengeRule(Type type)
	{
		// Removing a type that is absent does nothing.
		Challenge.Rules.Remove(type);
	}

	public enum GravityStyle
	{
		Normal,
		Reversed
	}

	public enum LoseOption
	{
		Retry,
		BackToMenu
	}

	public enum EscapeType
	{
		AnyZombie,
		Tank
	}
}

public enum LevelType
{
	Normal,
	Tutorial
}

public enum WinConditions
{
	AllConditions,
	AnyCondition
}
