// Stand-in for the engine's UnityEngine.Rendering enums: the values that the game stores in materials and renderers.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum CompareFunction
	{
		LessEqual = 4,
		Always = 8
	}

	public enum BlendMode
	{
		One = 1,
		SrcAlpha = 5,
		OneMinusSrcAlpha = 10
	}

	public enum CullMode
	{
		Front = 1,
		Back = 2
	}

	public enum RenderQueue
	{
		Geometry = 2000,
		Transparent = 3000
	}
}
