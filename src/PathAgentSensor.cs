/*
 * Sensor type with no behavior beyond SensorStructure.
 */
using UnityEngine;

public class PathAgentSensor : SensorStructure
{
}
