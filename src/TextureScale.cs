/*
 * Texture scale steps valued 1, 2, 4 and 8; no member is 0, so default(TextureScale) is unnamed.
 */
using System;

public enum TextureScale
{
	Full = 1,
	Half = 2,
	Quarter = 4,
	Eighth = 8
}
