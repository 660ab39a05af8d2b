/*
 * Boots the game. Awake logs system details, reads launch arguments and hardware support into
 * Preferences, migrates old files, instantiates the core manager prefabs and picks a platform
 * object. Update then moves through startup phases each frame, waiting for the platform to report
 * ready and for a camera manager to exist. It then applies preferences and hands off to the main
 * menu or a debug launch target. Once startup completes, the component disables itself so Update
 * no longer runs.
 */
using System;
using System.IO;
using UnityEngine;

public class StartupManager : MonoBehaviour
{
	public GameObject menuPrefab;

	public GameObject timeManagerPrefab;

	public GameObject prefabManagerPrefab;

	public GameObject iconManagerPrefab;

	public GameObject materialManagerPrefab;

	public GameObject terrainManagerPrefab;

	public GameObject soundManagerPrefab;

	public GameObject tileHighlightManagerPrefab;

	public GameObject platformSteamPrefab;

	public GameObject platformStandalonePrefab;

	public GameObject musicPlayerPrefab;

	public GameObject localizationManagerPrefab;

	private StartupPhase _startupPhase;

	private GameUtility gameUtility;

	/// <summary>
	/// Each phase change is logged through this setter.
	/// </summary>
	public StartupPhase startupPhase
	{
		get
		{
			return _startupPhase;
		}
		set
		{
			_startupPhase = value;
			Debug.Log("Startup phase: " + _startupPhase);
		}
	}

	private void Awake()
	{
		gameUtility = new GameUtility();
		startupPhase = StartupPhase.LoadManagers;
		Debug.Log("Startup Manager Awake v" + ChangeNotes.VersionString);
		// GetFloat returns 0 when the key has never been stored, as on a first launch.
		Debug.Log("Last version launched: " + PlayerPrefs.GetFloat("LastLaunchedVersion"));
		Debug.Log("Quality Settings " + QualitySettings.GetQualityLevel());
		Debug.Log("Quality Name " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
		foreach (string arg in Environment.GetCommandLineArgs())
		{
			Debug.Log("Launch arg:'" + arg + "'");
			// Matching ignores case, so safe, Safe and SAFE all turn on safe mode.
			if (arg.ToUpper() == "SAFE")
			{
				Preferences.isSafeMode = true;
			}
		}
		if (Preferences.isSafeMode)
		{
			Debug.Log("!!!IS LAUNCHING IN SAFE MODE");
		}
		// Any recorded earlier launch marks the welcome message as already shown.
		if (PlayerPrefs.HasKey("LastLaunchedVersion"))
		{
			PlayerPrefs.SetInt("HasShownWelcomeMessage", 1);
		}
		Debug.Log("-- System Info:");
		Debug.Log("operatingSystem: " + SystemInfo.operatingSystem);
		if (Environment.Is64BitOperatingSystem)
		{
			Debug.Log("Is 64 bit operating system");
		}
		else
		{
			Debug.Log("*** IS 32 BIT OPERATING SYSTEM");
		}
		Debug.Log("graphicsDeviceName: " + SystemInfo.graphicsDeviceName);
		Debug.Log("graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
		Debug.Log("graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
		Debug.Log("supports instancing: " + SystemInfo.supportsInstancing);
		Debug.Log("supports compute shaders: " + SystemInfo.supportsComputeShaders);
		Debug.Log("processorType: " + SystemInfo.processorType);
		Debug.Log("processorCount: " + SystemInfo.processorCount);
		Debug.Log("processorFrequency: " + SystemInfo.processorFrequency);
		Debug.Log("systemMemorySize:" + SystemInfo.systemMemorySize);
		Debug.Log("-- End System Info:");
		// Lacking either instancing or compute shader support turns mesh instancing off outright.
		if (!SystemInfo.supportsInstancing || !SystemInfo.supportsComputeShaders)
		{
			Debug.Log("-----DISABLING MESH INSTANCING");
			Preferences.DisableMeshInstancing = true;
			Preferences.disableInstancingFromHardware = true;
		}
		// For this one device name, instancing is turned off only while the player has not stored
		// their own mesh instancing preference.
		if (SystemInfo.graphicsDeviceName == "Intel HD Graphics 4000" && !Preferences.HasKey("PrefVideoKeyMeshInstancing"))
		{
			Debug.Log("Force-disabling mesh instancing for Intel HD Graphics 4000");
			Preferences.disableInstancingFromHardware = true;
		}
		FileManager.MigrateOldFiles();
		FileManager.MigratePersistentLocalFiles(Path.Combine(Application.persistentDataPath, FileManager.TagForType(FileType.StartingMap)), FileType.StartingMap);
		UnityEngine.Object.Instantiate(materialManagerPrefab);
		UnityEngine.Object.Instantiate(iconManagerPrefab);
		UnityEngine.Object.Instantiate(prefabManagerPrefab);
		// The menu is placed 1000 units up, away from the origin.
		UnityEngine.Object.Instantiate(menuPrefab, new Vector3(0f, 1000f, 0f), Quaternion.identity);
		UnityEngine.Object.Instantiate(tileHighlightManagerPrefab);
		UnityEngine.Object.Instantiate(soundManagerPrefab);
		UnityEngine.Object.Instantiate(musicPlayerPrefab);
		UnityEngine.Object.Instantiate(timeManagerPrefab);
		UnityEngine.Object.Instantiate(terrainManagerPrefab);
		GameObject buildingManagerObject = new GameObject();
		buildingManagerObject.AddComponent<BuildingManager>();
		buildingManagerObject.name = "Building Manager";
		startupPhase = StartupPhase.LoadPlatform;
		// The platform prefab is chosen by whether an app id text file exists in the working
		// directory.
		string path = Path.Combine(Path.GetFullPath("."), "steam_appid.txt");
		GameObject platformObject;
		if (File.Exists(path))
		{
			platformObject = UnityEngine.Object.Instantiate(platformSteamPrefab);
		}
		else
		{
			platformObject = UnityEngine.Object.Instantiate(platformStandalonePrefab);
		}
		bool platformInitialized = Platform.Instance.Init();
		Debug.Log("Platform init result: " + platformInitialized);
		// On a failed init, the first platform object is destroyed, the standalone prefab is
		// initialized in its place and the game is marked as offline.
		if (!platformInitialized)
		{
			Debug.LogWarning("PLATFORM INIT FAILED!!");
			Debug.LogWarning("Editor is falling back to standalone platform");
			UnityEngine.Object.Destroy(platformObject);
			platformObject = UnityEngine.Object.Instantiate(platformStandalonePrefab);
			Platform.Instance.Init();
			Platform.isOfflineMode = true;
		}
		Debug.Log("Startup Manager Awake Complete");
		ShowDebugAlerts();
	}

	private void ShowDebugAlerts()
	{
	}

	private void Update()
	{
		// The checks are sequential ifs, so several phases can pass in one frame. Once the
		// platform is ready and CameraManager exists, a single Update can run from LoadPlatform
		// through to completion.
		if (startupPhase == StartupPhase.LoadPlatform && null != Platform.Instance && Platform.Instance.IsReady)
		{
			startupPhase = StartupPhase.LoadCamera;
		}
		if (startupPhase == StartupPhase.LoadCamera && null != CameraManager.Instance)
		{
			startupPhase = StartupPhase.LoadBiomes;
		}
		// LoadBiomes has no work here and passes straight on.
		if (startupPhase == StartupPhase.LoadBiomes)
		{
			startupPhase = StartupPhase.LoadPreferencesAndLanguage;
		}
		if (startupPhase == StartupPhase.LoadPreferencesAndLanguage)
		{
			Preferences.ApplyAll();
			CompleteStartupAndLaunchMainMenu();
		}
	}

	private void CompleteStartupAndLaunchMainMenu()
	{
		startupPhase = StartupPhase.Complete;
		// Disabling the component stops Update, so this method runs once.
		base.enabled = false;
		Debug.Log("Startup complete, show welcome menu!");
		RenderManager.Instance.Init();
		Crafting.Init();
		// Music starts only when both master and music volume are above zero.
		if (Preferences.masterVolume > 0f && Preferences.musicVolume > 0f)
		{
			MusicPlayer.Instance.BeginForGameLaunch();
		}
		Menu.Instance.InitDynamicMenus();
		Menu.Instance.ResetToDefaultDisplayState();
		// The debug flags are checked in order, so loadImmediately wins over trailer capture and
		// the map editor; with none set, the welcome menu shows.
		if (DebugCommands.loadImmediately)
		{
			GameManager.Instance.LoadDefault(GameManager.Instance.OnLoadResultSaveFile);
		}
		else if (DebugCommands.isCapturingAutoTrailer)
		{
			FileManager.TryLoad(new FileMetadata("_Trailer Main Local 2.sav", FileSource.ApplicationPersistentData, FileType.SaveFile), null, LoadFlags.Full);
		}
		else if (DebugCommands.launchToMapEditor)
		{
			GameManager.Instance.ShowCreateScreen();
			Menu.Instance.createGameMenu.OnEditRuleSetPressed(null);
		}
		else
		{
			Menu.Instance.ShowWelcome();
		}
	}

	private void PrintDebugOutput()
	{
		// Logs TextDisplay.CompressedNumber for 154 times each power of ten from 1 to 10,000,000,
		// one line per value.
		Debug.Log(TextDisplay.CompressedNumber(154));
		Debug.Log(TextDisplay.CompressedNumber(1543));
		Debug.Log(TextDisplay.CompressedNumber(15430));
		Debug.Log(TextDisplay.CompressedNumber(154300));
		Debug.Log(TextDisplay.CompressedNumber(1543000));
		Debug.Log(TextDisplay.CompressedNumber(15430000));
		Debug.Log(TextDisplay.CompressedNumber(154300000));
		Debug.Log(TextDisplay.CompressedNumber(1543000000));
	}
}
