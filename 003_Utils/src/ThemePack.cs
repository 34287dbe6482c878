/*
 * An asset with an id, title, icon and splash string, which can only be set as serialized fields
 * in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New ThemePack.asset", menuName = "KittyKeeper/ThemePacks/ThemePack")]
public class ThemePack : ScriptableObject
{
    #region Vars
    [SerializeField]
    private string id;
    [SerializeField]
    private string title;
    [SerializeField]
    private Sprite icon;
    [SerializeField]
    private string splash;

    #endregion
}
