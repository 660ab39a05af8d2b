/*
 * ScriptableObject asset, creatable from the asset menu, that holds a bake shader, a runtime
 * shader, an alpha index and a list of texture outputs for impostor baking.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName ="New Bake Preset",order =86)]
public class AmplifyImpostorBakePreset : ScriptableObject {

	[SerializeField]
	public Shader BakeShader;

	[SerializeField]
	public Shader RuntimeShader;

	[SerializeField]
	public int AlphaIndex;

	[SerializeField]
	public List<TextureOutput> Output = new List<TextureOutput>();
}
