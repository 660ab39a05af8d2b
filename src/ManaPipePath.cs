/*
 * Component holding a mesh renderer reference for a mana pipe path, adding no behavior.
 */
using UnityEngine;

public class ManaPipePath : MonoBehaviour
{
    public MeshRenderer meshRenderer;
}
