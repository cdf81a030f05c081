/*
 * Flags a GameObject, which Unity ensures also has a MeshCollider, with one public bool.
 */
using UnityEngine;

[RequireComponent( typeof( MeshCollider ) )]
public class CustomCollider : MonoBehaviour
{
    public bool _buildY;
}
