/*
 * Shows a grid of profile-picture choices and saves the chosen one. Each show rebuilds a list of
 * up to 12 entries: four fixed cats, then shuffled rarer cats with shuffled common cats as filler,
 * plus a Facebook entry when a picture texture exists, and spawns one cell per entry framed by the
 * material for its position in panelColours. Selecting a cell highlights only that cell and sets
 * PlayerManager.Instance.ProfilePicture from its colour and identifier. Hiding destroys the cells
 * and saves the profile through PlayerManager.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

public class ProfileImageSelectorPanel : Panel
{
    [SerializeField, Header("Components")]
    private Transform scrollContent;
    
    [SerializeField] private ProfileImageCell cellPrefab;

    /// <summary>
    /// Indexed by cell position, both for each frame and for the colour stored on selection, so
    /// entries 0 up to one less than the cell count are read; an empty entry loads the light gray
    /// material.
    /// </summary>
    [SerializeField] private string[] panelColours;

    [SerializeField] private ProfileImageCell facebookProfileCell;
    private List<ProfileImageCell> cells;

    #region ProfileDataList


    /// <summary>
    /// Created lazily so PopulateProfiles can clear and refill it on the first show.
    /// </summary>
    private List<ProfileData> Profiles
    {
        get
        {
            if (profiles == null)
            {
                profiles = new List<ProfileData>();
            }
            return profiles;
        }
    }

    private List<ProfileData> profiles;
    
    #endregion

    public bool FtuEnabled { get; set; }

    #region onShow/onHide

    protected override void OnShow()
    {
        base.OnShow();

        PopulateCells();
    }

    protected override void OnHide()
    {
        ClearCells();
        PlayerManager.Instance.SaveProfileKitty();

        base.OnHide();
    }

    #endregion

    #region Cells

    private void ClearCells()
    {
        // Destroys every child of scrollContent, not only those tracked in cells, before emptying
        // the list.
        foreach (Transform transform in scrollContent)
        {
            Destroy(transform.gameObject);
        }
        cells.Clear();
    }

    private void PopulateCells()
    {
        if (cells == null)
        {
            cells = new List<ProfileImageCell>();
        }

        ClearCells();

        PopulateProfiles();

        ProfileImageCell spawnedCell;
        int index = 0;

        foreach (ProfileData data in Profiles)
        {
            spawnedCell = Instantiate(cellPrefab, scrollContent);

            // index advances only for cells that spawned, so positions stay contiguous with the
            // cells list.
            if (spawnedCell != null)
            {
                // The callback clears every cell's highlight before enabling the tapped one, so at
                // most one cell shows as selected.
                spawnedCell.Configure(index, data, (ProfileImageCell profileImageCell) =>
                {
                    foreach (ProfileImageCell cell in cells)
                    {
                        cell.Selection.gameObject.SetActive(false);
                    }

                    profileImageCell.Selection.gameObject.SetActive(true);

                    PlayerManager.Instance.ProfilePicture = new ProfilePicture(panelColours[profileImageCell.Position], profileImageCell.ProfileData.identifier);
                });

                spawnedCell.UpdateFrameWithColour(LoadMaterial(panelColours[index]));

                cells.Add(spawnedCell);

                index++;
            }
        }

        if (cells.Count > 0)
        {
            cells[0].OnSelect();
        }
    }

    private Material LoadMaterial(string colour)
    {
        if (string.IsNullOrEmpty(colour))
        {
            return Resources.Load<Material>(@"Materials/ProfilePicture/ProfilePictureLightGray");
        }

        return Resources.Load<Material>((@"Materials/ProfilePicture/ProfilePicture" + colour));
    }

    /// <summary>
    /// Anything but Common, Hero and KittyAdventures counts as rare; Common cats are gathered
    /// separately as filler.
    /// </summary>
    private bool AllowedRarityForRareCats(KittyController.Rarity rarity)
    {
        return (rarity != KittyController.Rarity.Common)
            && (rarity != KittyController.Rarity.Hero)
            && (rarity != KittyController.Rarity.KittyAdventures);
    }

    private void PopulateProfiles(int rowCount = 4)
    {
        const int maxCount = 12;

        //Static first
        Profiles.Clear();
        
        Profiles.Add(new ProfileData(PlayerKitties.Instance.JudeIdentifier, ProfileData.ProfileDataType.Cat));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.BootsIdentifier, ProfileData.ProfileDataType.Cat));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.CustardIdentifier, ProfileData.ProfileDataType.Cat));
        Profiles.Add(new ProfileData(PlayerKitties.Instance.TacoIdentifier, ProfileData.ProfileDataType.Cat));

        List<CustomKittyAttributes> socialCats = PlayerKitties.Instance.CatCollection.Where(x => AllowedRarityForRareCats(x.rarity)).ToList();
        socialCats.Shuffle();

        // Each rare cat short of rowCount adds one common cat: with rowCount 4 and 1 rare cat, 1
        // rare and 7 commons are taken, giving 4 + 1 + 7 = 12 when enough commons exist.
        var requiredCommonNumber = rowCount;

        if (socialCats.Count < rowCount)
        {
            requiredCommonNumber += rowCount - socialCats.Count;
        }

        //Common cats is fallback
        var commonCats = PlayerKitties.Instance.CatCollection.Where(x => x.rarity == KittyController.Rarity.Common).ToList();
        commonCats.Shuffle();

        for (int i = 0; i < Mathf.Min(rowCount, socialCats.Count); i++)
        {
            Profiles.Add(new ProfileData(socialCats[i].catId, ProfileData.ProfileDataType.Cat));
        }

        for (int i = 0; i < Mathf.Min(requiredCommonNumber, commonCats.Count); i++)
        {
            Profiles.Add(new ProfileData(commonCats[i].catId, ProfileData.ProfileDataType.Cat));
        }

        if ((FacebookManager.Instance != null) && (FacebookManager.Instance.IsLoggedIn))
        {
            if (FacebookManager.HasProfilePictureTexture)
            {
                // At the full 12 the Facebook entry replaces the last cat instead of growing the
                // list; with 4 rare and 4 common cats, the last common cat is dropped.
                if (Profiles.Count == maxCount)
                {
                    Profiles[Profiles.Count - 1] = new ProfileData(@"FB", ProfileData.ProfileDataType.Facebook);
                }
                else
                {
                    Profiles.Add(new ProfileData(@"FB", ProfileData.ProfileDataType.Facebook));
                }
            }
            else
            {
                Debug.Log(@"FacebookManager.Instance.ProfilePicture is Null. Consider refreshing API calls. Confirm permissions are correct.");
            }
        }
    }

    #endregion

    public override void OnBackPressed()
    {
    }
}
