/*
 * Holds one Kitty Adventures theme as an editor-created asset with an id, a challenge item sprite
 * name and a leaderboard panel theme. Localized item names and the title are not stored; each read
 * looks them up through translation terms built from themeId.
 */
using UnityEngine;

/// <summary>
/// Defines a theme for Kitty Adventures including, achievement name strings
/// Icons for Kitty adventures
/// Character customization graphics for High Rank adventures.
/// </summary>
[CreateAssetMenu(fileName = "New KittyAdventuresChallengeTheme.asset", menuName = "KittyKeeper/KittyAdventures/ChallengeTheme")]
public class KittyAdventuresChallengeTheme : ScriptableObject
{
    [SerializeField]
    private string themeId;

    [SerializeField]
    private string challengeItemSpriteName;

    [SerializeField]
    private KittyAdventurePanelTheme leaderboardPanelTheme;

    public string ThemeId
    {
        get { return themeId; }
    }

    public string ChallengItemSpriteName
    {
        get { return challengeItemSpriteName; }
    }

    public KittyAdventurePanelTheme LeaderboardPanelTheme
    {
        get { return leaderboardPanelTheme; }
    }

    public string ChallengeItemNameSingular
    {
        get
        {
            return Translation.Get(ChallengeItemNameTermFormat, this.themeId, "Singular");
        }
    }

    public string ChallengeItemNamePlural
    {
        get
        {
            return Translation.Get(ChallengeItemNameTermFormat, this.themeId, "Plural");
        }
    }

    public string ChallengeTitle
    {
        get
        {
            return Translation.Get("KittyAdventures/Challenge/{0}/Title", this.themeId);
        }
    }

    /// <summary>
    /// The theme id goes into {0}, and "Singular" or "Plural" into {1}. KittyAdventuresInfoPanel
    /// writes the same plural term inline, so a change here must be matched there.
    /// </summary>
    private const string ChallengeItemNameTermFormat = "KittyAdventures/Challenge/{0}/ItemName/{1}";
}
