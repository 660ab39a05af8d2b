/*
 * Bit flags, one distinct bit each and combinable with |; zero names no member.
 */
using System;

[Flags]
public enum OverrideMask
{
	OutputToggle = 1,
	NameSuffix = 2,
	RelativeScale = 4,
	ColorSpace = 8,
	QualityCompression = 0x10,
	FileFormat = 0x20
}
