/*
 * An empty component; in this code, SplashScreenLoader only switches its GameObject on.
 */
using UnityEngine;
using KittyKingdom.Buttons;

public class BugInfoPanel : MonoBehaviour
{

}
