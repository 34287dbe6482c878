/*
 * Serializable entry whose Description property looks up translated text keyed by imageName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class GameLoopItem
{
    public string imageName;
    public string description;

    public string Description
    {
        get
        {
            return Translation.Get("Panels/GameLoopPanel/{0}/Description", imageName);
        }
    }
}
