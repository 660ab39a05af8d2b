/*
 * Adds nothing to ItemAgent; SelectionBase makes Scene view clicks select this object.
 */
using UnityEngine;

[SelectionBase]
public class Wagon : ItemAgent
{
}
