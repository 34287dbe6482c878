/*
 * Holds one room's renovation data: coin cost, shed upgrade cost, unlock time, required materials
 * and debris objects. SetRoom binds the room and derives the rush gem price from the unlock time.
 * Renovate and Unlock pass the work to HouseController. GetUnlockedLevel finds which player level
 * unlocks the bound room.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomUnlock : MonoBehaviour
{
    private RoomManager room;

    [SerializeField]
    private int renovationCost;
    [SerializeField]
    private int shedUpgrade;
    [SerializeField]
    private int unlockTimeSeconds;
    private int rushGemRequirement;

    [System.Serializable]
    public struct RequiredMaterial
    {
        public MaterialItem material;
        public int cost;
    }

    [SerializeField]
    private List<RequiredMaterial> requiredMaterials;

    [SerializeField]
    private List<Transform> roomDebris;


	public RoomUnlock Instance { get; private set; }
	public int RenovationCost => renovationCost;
    public int ShedUpgrade => shedUpgrade;
    public int UnlockTimeSeconds => unlockTimeSeconds;
    public int RushGemRequirement { get => rushGemRequirement; set => rushGemRequirement = value; }	
    public List<RequiredMaterial> RequiredMaterials => requiredMaterials;
    private bool IsShedUpgradeAvailable => shedUpgrade > 0;

    private void Awake()
    {
        if (Instance != null)
            return;

        Instance = this;
    }

    public void SetRoom(RoomManager room)
    {
        this.room = room;
        // Float division turns seconds into fractional hours. For example, 5400 seconds gives 1.5,
        // where integer division would give 1.
        rushGemRequirement = Utils.Currency.CalculateGemCost((float)unlockTimeSeconds / 3600f);
    }

    public void Unlock()
    {
        HouseController.Instance.ConfigureRoomStatuses();
    }

    public void Renovate()
    {
        if (room == null)
            return;
        HouseController.Instance.SetRenovatedRoom(room.RoomNumber);
    }

    /// <summary>
    /// Fails as soon as either the coin cost or any material cost cannot be met. With an empty
    /// material list, only coins matter.
    /// </summary>
    private bool CanUpgrade()
    {
        if (!PlayerCurrency.Instance.CanSpendCoins(renovationCost))
            return false;

        foreach(RequiredMaterial material in RequiredMaterials)
        {
            if (!HardwareManager.Instance.CanRemoveHardware(material.material, material.cost))
                return false;
        }

        return true;
    }

    public void RemoveDebris()
    {
        foreach(Transform debris in roomDebris)
        {
            if(debris != null)
                debris.gameObject.SetActive(false);
        }
    }

    public void ShowDebris()
    {
        foreach (Transform debris in roomDebris)
        {
            if (debris != null)
                debris.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A zero or negative shed cost spends nothing.
    /// </summary>
    public void UpgradeShed()
    {
        if(IsShedUpgradeAvailable)
            PlayerCurrency.Instance.SpendCoins(shedUpgrade, PlayerCurrency.SpendTypes.ShedUpgrade, string.Empty, string.Empty);
    }

    public int? GetUnlockedLevel()
    {
        // Casting to a nullable type makes FirstOrDefault return null when no level matches,
        // rather than a default struct. Levels with an empty roomUnlock are skipped. room must
        // already be set through SetRoom.
        PlayerLevel.LevelData? levelData = PlayerLevel.Instance.AllLevelData.Cast<PlayerLevel.LevelData?>().FirstOrDefault(x => !string.IsNullOrEmpty(x.Value.roomUnlock) && x.Value.roomUnlock == room.RoomNumber);
        if (levelData.HasValue)
            return levelData.Value.level;
        else
            return null;
    }
}
