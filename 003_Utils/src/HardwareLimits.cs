/*
 * Serializable bounds for one hardware item's amount, with a clamp flag.
 */
using System;
using UnityEngine;

[Serializable]
public class HardwareLimits
{
    public bool clamp;
    public MaterialItem hardware;
    public int min;
    public int max = 99999;
}
