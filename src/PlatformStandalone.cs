/*
 * Standalone platform subclass that adds nothing to its Platform base.
 */
using UnityEngine;

public class PlatformStandalone : Platform
{

}
