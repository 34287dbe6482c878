/*
 * An empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using TorvaRa;

public class KittyCelebration : MonoBehaviour
{
}
