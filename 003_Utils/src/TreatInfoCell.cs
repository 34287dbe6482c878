/*
 * Declares no members, so as a component it adds no behaviour.
 */
using TMPro;
using UnityEngine;

public class TreatInfoCell : MonoBehaviour
{
}
