/*
 * Structure type with no behavior beyond Structure.
 */
using UnityEngine;

public class PowerStructure : Structure
{
}
