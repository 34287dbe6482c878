/*
 * Holds static string lists shared by every instance: neutral, male and female prefix and middle
 * lists, one post list, and lists named poshCat, dinosaurCat, sharkCat and donutCat. Each list
 * starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class NameGenerator: MonoBehaviour 
{
	private static List<string> neutralPre = new List<string>();
	private static List<string> malePre = new List<string>();
	private static List<string> femalePre = new List<string>();
	private static List<string> neutralMiddle = new List<string>();
	private static List<string> maleMiddle = new List<string>();
	private static List<string> femaleMiddle = new List<string>();
	private static List<string> post = new List<string>();
	private static List<string> poshCat = new List<string>();
	private static List<string> dinosaurCat = new List<string>();
	private static List<string> sharkCat = new List<string>();
	private static List<string> donutCat = new List<string>();
    
}
