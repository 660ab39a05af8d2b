// Stand-in for the engine's Resources: loads from the folder "Resources" beside the running program; text files become TextAssets, other asked types blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] TextExtensions = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".yaml" };
		// Loaded assets by file path and type, so loading twice gives the same object as in the engine.
		private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		private static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		// The asset at the path (no extension) below Resources: a TextAsset for a text file; for any
		// other asked type a blank placeholder of that type (a GameObject: a prefab carrying the component named after it, if any); null when a text is asked for and no file exists.
		public static T Load<T>(string path) where T : Object
		{
			string file = FindFile(path);
			if (file != null)
			{
				Object asset = AssetFor(file, typeof(T));
				if (asset != null)
				{
					return (T)asset;
				}
			}
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			return (T)AssetFor(Path.Combine(Root, path), typeof(T));
		}

		// Every asset of the type in the folder below Resources and its subfolders, in path order.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			string folder = Path.Combine(Root, path);
			if (Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					T asset = AssetFor(file, typeof(T)) as T;
					if (asset != null)
					{
						found.Add(asset);
					}
				}
			}
			return found.ToArray();
		}

		private static string FindFile(string path)
		{
			string full = Path.Combine(Root, path);
			string folder = Path.GetDirectoryName(full);
			if (!Directory.Exists(folder))
			{
				return null;
			}
			string stem = Path.GetFileName(full);
			string[] files = Directory.GetFiles(folder, stem + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (Path.GetFileNameWithoutExtension(file) == stem && !file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
				{
					return file;
				}
			}
			return null;
		}

		private static bool IsText(string file)
		{
			return Array.IndexOf(TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
		}

		// The asset a file gives for the asked type, or null when it cannot give one.
		private static Object AssetFor(string file, Type type)
		{
			bool text = IsText(file);
			Type assetType = text && type.IsAssignableFrom(typeof(TextAsset)) ? typeof(TextAsset) : type;
			Object asset;
			if (loaded.TryGetValue((file, assetType), out asset) && asset)
			{
				return asset;
			}
			string name = Path.GetFileNameWithoutExtension(file);
			if (assetType == typeof(TextAsset))
			{
				if (!text || !File.Exists(file))
				{
					return null;
				}
				asset = new TextAsset(name, File.ReadAllBytes(file));
			}
			else if (type == typeof(GameObject))
			{
				if (text)
				{
					return null;
				}
				GameObject prefab = new GameObject(name, true);
				prefab.isPlaceholder = true;
				// A blank prefab carries the component named after it, where the game has one.
				Type named = Placeholders.ComponentNamed(name);
				if (named != null)
				{
					prefab.AddComponent(named);
				}
				asset = prefab;
			}
			else
			{
				if (text || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
					|| type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					return null;
				}
				asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateBlankInstance(type) : (Object)Activator.CreateInstance(type, true);
				asset.name = name;
			}
			loaded[(file, assetType)] = asset;
			return asset;
		}
	}
}
