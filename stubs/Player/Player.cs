// Stand-in for the engine player: builds the game's start scene in code and runs the frame loop.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Player
{
	/// <summary>The scene objects that the game reaches through their Instance.</summary>
	private static readonly Type[] SceneObjects =
	{
		typeof(GameManager), typeof(BlockManager), typeof(CameraManager), typeof(CustomCursor), typeof(AgentManager),
		typeof(RenderManager), typeof(TargetManager), typeof(WaterManager), typeof(MeshManager), typeof(DebugManager),
		typeof(EventSystem)
	};

	public static int Main(string[] args)
	{
		int frames = int.MaxValue;
		int index = Array.IndexOf(args, "--frames");
		if (index >= 0 && index + 1 < args.Length)
		{
			frames = int.Parse(args[index + 1]);
		}
		LoadStartScene();
		int ran = EngineLoop.Run(frames);
		Console.WriteLine("Ran " + ran + " frames.");
		return 0;
	}

	/// <summary>
	/// The start scene: StartupManager with each prefab field holding a prefab that carries the
	/// component the field names (menuPrefab carries Menu), and the scene objects.
	/// </summary>
	public static StartupManager LoadStartScene()
	{
		EngineLoop.BeginScene();
		GameObject startup = new GameObject();
		startup.name = "Startup Manager";
		StartupManager startupManager = startup.AddComponent<StartupManager>();
		foreach (FieldInfo field in typeof(StartupManager).GetFields())
		{
			if (field.FieldType == typeof(GameObject) && field.Name.EndsWith("Prefab"))
			{
				string name = char.ToUpperInvariant(field.Name[0]) + field.Name.Substring(1, field.Name.Length - "Prefab".Length - 1);
				field.SetValue(startupManager, EngineLoop.CreatePrefab(name, typeof(StartupManager).Assembly.GetType(name, true)));
			}
		}
		// Missing art: the terrain's splat textures, which TerrainContainer reads one per
		// TerrainTextureType in that order, are blank.
		PrefabManager prefabs = startupManager.prefabManagerPrefab.GetComponent<PrefabManager>();
		foreach (TerrainTextureType textureType in Enum.GetValues(typeof(TerrainTextureType)))
		{
			prefabs.terrainSplatTextures.Add(new Texture2D(1, 1, TextureFormat.RGBA32, false));
		}
		// Every market's prefab carries a Market, as the one named market does.
		foreach (GameObject market in new[] { prefabs.generalGoodsStore, prefabs.hospital, prefabs.specialtyGoodsStore, prefabs.fancyFoods })
		{
			market.AddComponent<Market>();
		}
		foreach (Type type in SceneObjects)
		{
			GameObject sceneObject = new GameObject();
			sceneObject.name = type.Name;
			sceneObject.AddComponent(type);
		}
		EngineLoop.EndScene();
		return startupManager;
	}
}
