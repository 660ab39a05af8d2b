/*
 * Four single-bit deferred buffer flags; all set together make 15.
 */
using System;
using UnityEngine;

[Flags]
public enum DeferredBuffers
{
	AlbedoAlpha = 1,
	SpecularSmoothness = 1 << 1,
	NormalDepth = 1 << 2,
	EmissionOcclusion = 1 << 3,
}
