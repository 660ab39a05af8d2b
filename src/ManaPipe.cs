/*
 * Pipe path used for mana pipes, taking all its behavior from PipePath.
 */
using UnityEngine;

public class ManaPipe : PipePath
{
}
