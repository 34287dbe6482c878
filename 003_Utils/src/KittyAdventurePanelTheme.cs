using UnityEngine;

/// <summary>
/// Defines background colors for backgrounds of the Adventure Event panels.
/// </summary>
[System.Serializable]
public class KittyAdventurePanelTheme
{
    /// <summary>
    /// Theme names are plain strings that the panels resolve; an unknown name is not checked here.
    /// </summary>
    [SerializeField]
    private string foregroundTheme;

    [SerializeField]
    private string backgroundTheme;

    public string ForegroundTheme
    {
        get { return foregroundTheme; }
    }

    public string BackgroundTheme
    {
        get { return backgroundTheme; }
    }
}
