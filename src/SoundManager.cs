/*
 * Plays menu and gameplay sound effects through the menu's shared audio source. It picks a clip
 * for each effect type from inspector-assigned fields, or from lists that yield a random variant.
 * Callers either play an effect at once or queue one with QueueSound and fire it later with
 * PlayQueuedSound, which keeps only the latest queued effect. Both play paths block a repeat of
 * the same effect for a short countdown that Update runs down on menu time. Every static entry
 * point goes through the instance set in Awake, so a SoundManager must wake before any of them is
 * called.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// When true, each played effect is recorded so that an immediate repeat of the same type is
	/// skipped until the countdown runs out.
	/// </summary>
	public static bool suppressDuplicateSounds = true;

	public AudioClip buttonPressDown;

	public AudioClip buttonPressUp;

	public AudioClip closeMenu;

	public AudioClip completeTutorialStep;

	public AudioClip objectHover;

	public AudioClip openMenu;

	/// <summary>
	/// List fields hold variants of one sound; a null or empty list makes its effect play nothing.
	/// </summary>
	public System.Collections.Generic.List<AudioClip> rotateCursor;

	public AudioClip activateSwitch;

	public AudioClip barrierGateDown;

	public AudioClip barrierGateUp;

	public System.Collections.Generic.List<AudioClip> buildBlock;

	public System.Collections.Generic.List<AudioClip> buildBuilding;

	public AudioClip destroyBlock;

	public System.Collections.Generic.List<AudioClip> destroyBuilding;

	public System.Collections.Generic.List<AudioClip> destroyWoodBlock;

	public AudioClip placeBuildingError;

	public System.Collections.Generic.List<AudioClip> placeFootPath;

	public System.Collections.Generic.List<AudioClip> placeRoad;

	public System.Collections.Generic.List<AudioClip> placeWoodStructure;

	public AudioClip removeWorker;

	public AudioClip spawnWorker;

	public AudioClip terrainDig;

	public AudioClip upgradeBuilding;

	public System.Collections.Generic.List<AudioClip> sellGoods;

	public AudioClip crusher;

	public AudioClip market;

	public AudioClip house;

	public AudioClip confirmCommand;

	/// <summary>
	/// Only one effect can wait here; a later QueueSound overwrites an earlier one that has not
	/// been played yet.
	/// </summary>
	private SoundEffectType queuedType;

	private static SoundManager instance;

	private SoundEffectType lastPlayedMenuEffect;

	/// <summary>
	/// Menu time left before lastPlayedMenuEffect is cleared; zero or less means no suppression is
	/// running.
	/// </summary>
	private float lastPlayedCountdown;

	public static SoundManager Instance => instance;

	private void Awake()
	{
		// The last SoundManager to wake replaces any earlier one as the target of the static
		// calls.
		instance = this;
	}

	private void Update()
	{
		if (lastPlayedCountdown > 0f)
		{
			// Example: if deltaMenuTime is 0.02 each frame, 0.05 becomes 0.03, then 0.01, then
			// -0.01, so the same effect stays blocked for three Updates.
			lastPlayedCountdown -= TimeManager.deltaMenuTime;
			if (lastPlayedCountdown <= 0f)
			{
				lastPlayedMenuEffect = SoundEffectType.None;
			}
		}
	}

	public static void QueueSound(SoundEffectType type)
	{
		// The enum's zero value is ignored, so queuing it cannot erase a sound that is already
		// queued.
		if (type != 0)
		{
			instance.queuedType = type;
		}
	}

	public static void QueueBuildSound(StructureType type)
	{
		QueueSound(EffectForBuildStructure(type));
	}

	public static void QueueRemoveSound(StructureType type)
	{
		QueueSound(EffectForRemoveStructure(type));
	}

	public static void PlayQueuedSound()
	{
		if (instance.queuedType != 0)
		{
			PlaySoundEffect(instance.queuedType);
			// Cleared after playing so that the same effect does not fire again on the next call.
			instance.queuedType = SoundEffectType.None;
		}
	}

	public static void PlaySoundEffect(SoundEffectType type)
	{
		// A repeat of the effect played within the countdown is dropped, and the countdown is not
		// restarted.
		if (type == instance.lastPlayedMenuEffect)
		{
			return;
		}
		AudioClip audioClip = instance.ClipForEffect(type);
		if (null != audioClip)
		{
			// Volume is soundEffectVolume times masterVolume; for example, 0.8 and 0.5 give 0.4.
			Menu.Instance.audioSource.PlayOneShot(audioClip, Preferences.soundEffectVolume * Preferences.masterVolume);
		}
		// The type is recorded even when no clip was found, so a missing clip still blocks its own
		// repeat.
		if (suppressDuplicateSounds)
		{
			instance.lastPlayedMenuEffect = type;
			instance.lastPlayedCountdown = 0.05f;
		}
	}

	public static void PlayInterfaceSoundEffect(SoundEffectType type)
	{
		if (type == instance.lastPlayedMenuEffect)
		{
			return;
		}
		// Interface sounds add a per-type scale: with interfaceVolume 0.8, masterVolume 0.5 and
		// ConfirmCommand's 0.3, the clip plays at 0.12.
		float adj = VolAdjustment(type);
		PlayInterfaceClip(instance.ClipForEffect(type), adj);
		if (suppressDuplicateSounds)
		{
			instance.lastPlayedMenuEffect = type;
			instance.lastPlayedCountdown = 0.05f;
		}
	}

	public static void PlayInterfaceClip(AudioClip clip, float adj)
	{
		if (null != clip)
		{
			Menu.Instance.audioSource.PlayOneShot(clip, Preferences.interfaceVolume * Preferences.masterVolume * adj);
		}
	}

	/// <summary>
	/// Types not listed keep full volume.
	/// </summary>
	private static float VolAdjustment(SoundEffectType type)
	{
		switch (type)
		{
		case SoundEffectType.ConfirmCommand:
			return 0.3f;
		case SoundEffectType.CompleteTutorialStep:
			return 0.4f;
		default:
			return 1f;
		}
	}

	/// <summary>
	/// Maps an effect to a clip. Some effects share clips: BeginPlacePath uses the footpath list,
	/// ConnectLogic uses buildBlock and DisconnectLogic uses destroyBlock. Unlisted types return
	/// null, so nothing plays.
	/// </summary>
	private AudioClip ClipForEffect(SoundEffectType type)
	{
		switch (type)
		{
		case SoundEffectType.ButtonPressDown:
			return buttonPressDown;
		case SoundEffectType.ButtonPressUp:
			return buttonPressUp;
		case SoundEffectType.CloseMenu:
			return closeMenu;
		case SoundEffectType.OpenMenu:
			return openMenu;
		case SoundEffectType.ObjectHover:
			return objectHover;
		case SoundEffectType.RotateCursor:
			return RandomClip(rotateCursor);
		case SoundEffectType.BeginPlacePath:
			return RandomClip(placeFootPath);
		case SoundEffectType.ConfirmCommand:
			return confirmCommand;
		case SoundEffectType.CompleteTutorialStep:
			return completeTutorialStep;
		case SoundEffectType.ActivateSwitch:
			return activateSwitch;
		case SoundEffectType.BarrierGateDown:
			return barrierGateDown;
		case SoundEffectType.BarrierGateUp:
			return barrierGateUp;
		case SoundEffectType.BuildBlock:
			return RandomClip(buildBlock);
		case SoundEffectType.BuildBuilding:
			return RandomClip(buildBuilding);
		case SoundEffectType.DestroyBlock:
			return destroyBlock;
		case SoundEffectType.DestroyBuilding:
			return RandomClip(destroyBuilding);
		case SoundEffectType.DestroyWoodBlock:
			return RandomClip(destroyWoodBlock);
		case SoundEffectType.PlaceFootPath:
			return RandomClip(placeFootPath);
		case SoundEffectType.PlaceRoad:
			return RandomClip(placeRoad);
		case SoundEffectType.PlaceWoodStructure:
			return RandomClip(placeWoodStructure);
		case SoundEffectType.PlaceBuildingError:
			return placeBuildingError;
		case SoundEffectType.RemoveWorker:
			return removeWorker;
		case SoundEffectType.SpawnWorker:
			return spawnWorker;
		case SoundEffectType.SellGoods:
			return RandomClip(sellGoods);
		case SoundEffectType.TerrainDig:
			return terrainDig;
		case SoundEffectType.UpgradeBuilding:
			return upgradeBuilding;
		case SoundEffectType.ConnectLogic:
			return RandomClip(buildBlock);
		case SoundEffectType.DisconnectLogic:
			return destroyBlock;
		default:
			return null;
		}
	}

	private AudioClip RandomClip(System.Collections.Generic.List<AudioClip> clipList)
	{
		if (clipList == null)
		{
			return null;
		}
		int clipCount = clipList.Count;
		if (clipCount == 0)
		{
			return null;
		}
		if (clipCount == 1)
		{
			return clipList[0];
		}
		// Random.Range with integers excludes the upper bound, so three clips give an index of 0,
		// 1 or 2.
		return clipList[Random.Range(0, clipCount)];
	}

	/// <summary>
	/// Only Lodge, Market and Crusher have clips; every other building type returns null.
	/// </summary>
	public static AudioClip ClipForBuilding(BuildingType type)
	{
		switch (type)
		{
		case BuildingType.Lodge:
			return instance.house;
		case BuildingType.Market:
			return instance.market;
		default:
			if (type == BuildingType.Crusher)
			{
				return instance.crusher;
			}
			return null;
		}
	}

	/// <summary>
	/// Apart from None, FootPath and Road, every structure type maps to BuildBlock.
	/// </summary>
	public static SoundEffectType EffectForBuildStructure(StructureType type)
	{
		switch (type)
		{
		case StructureType.None:
			return SoundEffectType.None;
		case StructureType.FootPath:
			return SoundEffectType.PlaceFootPath;
		case StructureType.Road:
			return SoundEffectType.PlaceRoad;
		case StructureType.Support:
		case StructureType.Stairs:
		case StructureType.Chute:
		case StructureType.WoodWall:
		case StructureType.HalfStairs:
		case StructureType.SupportRamp:
		case StructureType.HalfSupportRamp:
		case StructureType.SupportHalf:
		case StructureType.WoodBridge:
		case StructureType.PillarScaffold:
			return SoundEffectType.BuildBlock;
		default:
			return SoundEffectType.BuildBlock;
		}
	}

	/// <summary>
	/// Paths and roads reuse their placement sounds on removal. The listed wooden-style structures
	/// get DestroyWoodBlock, and all other types get DestroyBlock.
	/// </summary>
	public static SoundEffectType EffectForRemoveStructure(StructureType type)
	{
		switch (type)
		{
		case StructureType.None:
			return SoundEffectType.None;
		case StructureType.FootPath:
			return SoundEffectType.PlaceFootPath;
		case StructureType.Road:
			return SoundEffectType.PlaceRoad;
		case StructureType.Support:
		case StructureType.Stairs:
		case StructureType.Chute:
		case StructureType.WoodWall:
		case StructureType.HalfStairs:
		case StructureType.SupportRamp:
		case StructureType.HalfSupportRamp:
		case StructureType.SupportHalf:
		case StructureType.WoodBridge:
		case StructureType.PillarScaffold:
			return SoundEffectType.DestroyWoodBlock;
		default:
			return SoundEffectType.DestroyBlock;
		}
	}

	/// <summary>
	/// Returns SpawnWorker whatever item type is passed.
	/// </summary>
	public static SoundEffectType EffectForSpawn(ItemType spawnedItemType)
	{
		return SoundEffectType.SpawnWorker;
	}
}
