using System;

/// <summary>
/// One texture output of an impostor bake preset. The preset only keeps a list of them; nothing in
/// the game reads their settings.
/// </summary>
[Serializable]
public class TextureOutput
{
}
