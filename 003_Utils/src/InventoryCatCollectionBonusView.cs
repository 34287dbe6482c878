/*
 * Builds the row of bonus cells for one kitty. It clears earlier cells, adds a treat cell if the
 * kitty has a treat, then adds a hat cell, or an equip-hat cell when the kitty has no hat but can
 * wear one. Every created cell goes into bonusCells so the next ClearBonuses can destroy it.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryCatCollectionBonusView : MonoBehaviour
{
    [SerializeField]
    private InventoryCatCollectionBonusCell     bonusCell;

    [SerializeField]
    private InventoryCatCollectionBonusCell     equipHatCell;

    [SerializeField]
    private Transform                           container;

    /// <summary>
    /// Tracks only the clones made by LoadBonuses; the two template cells are never added, so
    /// clearing leaves them in place.
    /// </summary>
    private List<InventoryCatCollectionBonusCell>   bonusCells = new List<InventoryCatCollectionBonusCell>();

    public void LoadBonuses(CustomKittyAttributes attributes)
    {
        // Clearing comes first, so a null kitty leaves the row empty instead of showing the
        // previous kitty's bonuses.
        ClearBonuses();

        if (attributes == null)
            return;

        //Setup treat.
        if (attributes.HasTreat)
        {
            // The template's GameObject is cloned and activated only after Configure, so the clone
            // is set up before it becomes visible.
            var cell = Instantiate(bonusCell.gameObject, container);

            if (cell != null)
            {
                var cellRef = cell.GetComponent<InventoryCatCollectionBonusCell>();
                if (cellRef != null)
                {
                    bonusCells.Add(cellRef);
                    cellRef.Configure(attributes, InventoryCatCollectionBonusCell.BonusType.Treat);
                    cell.SetActive(true);
                }
            }
        }

        //Setup hat.
        if (attributes.HasHat)
        {
            var cell = Instantiate(bonusCell.gameObject, container);

            if (cell != null)
            {
                var cellRef = cell.GetComponent<InventoryCatCollectionBonusCell>();
                if (cellRef != null)
                {
                    bonusCells.Add(cellRef);
                    cellRef.Configure(attributes, InventoryCatCollectionBonusCell.BonusType.Hat);
                    cell.SetActive(true);
                }
            }
        }
        else if (HatManager.CanWearHat(attributes))
        {
            // The equip-hat template is cloned as a component, so the clone is already typed and
            // needs no GetComponent lookup.
            var cell = Instantiate(equipHatCell, container);

            if (cell != null)
            {
                bonusCells.Add(cell);
                cell.Configure(attributes, InventoryCatCollectionBonusCell.BonusType.EquipHat);
                cell.gameObject.SetActive(true);
            }
        }
    }

    public void ClearBonuses()
    {
        for (int i = 0; i < bonusCells.Count; i++)
        {
            // Cells already destroyed elsewhere compare equal to null in Unity and are skipped.
            if (bonusCells[i] != null)
                Destroy(bonusCells[i].gameObject);
        }

        bonusCells.Clear();
    }
}
