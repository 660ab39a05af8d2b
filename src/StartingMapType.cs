/*
 * How a starting map is chosen; Random is the zero default.
 */
using System;

public enum StartingMapType
{
	Random,
	FromSpecifiedFile,
	FromScenario
}
