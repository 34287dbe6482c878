/*
 * Holds five static string lists, empty at start and shared by every instance; nothing here reads
 * or fills them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatBioGenerator : MonoBehaviour
{
    private static List<string> genders = new List<string>();
    private static List<string> interests = new List<string>();
    private static List<string> personalities = new List<string>();
    private static List<string> favouriteFoods = new List<string>();
    private static List<string> favouriteToys = new List<string>();
}
