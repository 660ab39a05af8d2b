/*
 * A pipe path type that adds nothing beyond PipePath itself.
 */
using UnityEngine;

public class SteamPipe : PipePath
{
}
