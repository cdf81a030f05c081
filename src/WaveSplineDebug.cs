/*
 * Empty component; it adds no behaviour to its object.
 */
using UnityEngine;

public class WaveSplineDebug : MonoBehaviour
{
}
