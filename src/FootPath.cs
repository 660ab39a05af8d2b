/*
 * Declares a FootPath type that adds nothing to AgentPath.
 */
using UnityEngine;


public class FootPath : AgentPath
{

}
