/*
 * Holds a factory asset that builds furniture-placement quests, and the quest type itself.
 * GenerateQuest checks CanGenerateQuest and applies common setup. Configure then picks the
 * required count and reads any furniture or category condition into the quest. When the quest
 * starts or is reloaded, it listens to ItemPlacement's onItemPlaced and counts placements that
 * match both its furniture ID and its category. Progress is the placed count over NumberRequired,
 * and ending the quest unsubscribes from the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JangleTools.UI.SelectableSystem;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/PlaceFurnitureQuest", fileName = "PlaceFurnitureQuestFactory.asset")]
public class PlaceFurnitureQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Passed into each generated quest. When set, the quest refreshes or clears its tutorial step
    /// on each matching placement.
    /// </summary>
    [SerializeField]
    private bool runFTU;

    /// <summary>
    /// Returns null when CanGenerateQuest fails, so callers must handle a missing quest.
    /// </summary>
    public override KittyQuest GenerateQuest()
    {
        
        if (!CanGenerateQuest())
        {
            return null;
        }

        PlaceFurnitureQuest newQuest = new PlaceFurnitureQuest();
        CommonConfigure(newQuest);

        newQuest.Configure(QuestRequirements, runFTU, conditions);

        return newQuest;
    }

	public override bool IsQuestFromFactory(KittyQuest quest)
	{
		return quest is PlaceFurnitureQuest;
	}

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return(new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Furniture,
            KittyQuest.KittyQuestCondition.ConditionType.FurnitureCategory
        });
    }

	[Serializable]
	public class PlaceFurnitureQuest : KittyQuest
    {
		
		[JsonProperty]
		[SerializeField]
		private string furnitureID;
		
		[JsonProperty]
		[SerializeField]
		private string furnitureCategory;
		
		/// <summary>
		/// Saved with the quest, so the count survives a reload.
		/// </summary>
		[JsonProperty]
		[SerializeField]
		private int placed = 0;

		/// <summary>
		/// Unlike the fields above, this field has no serialization attribute.
		/// </summary>
		private bool runFTU = false;

		[JsonIgnore]
		public override float Progress
		{
			get
			{
				if (forceComplete)
				{
					return 1.0f;
				}
				
				// Worked example: 2 placed of 3 required gives 0.667, and 4 placed of 3 is clamped
				// to 1.
				return Mathf.Clamp01((float)placed / (float)NumberRequired);
			}
		}

		[JsonIgnore]
		public override string QuestName
		{
			get
			{
				return ClassQuestName(GetType().Name);
			}
		}
		
		[JsonIgnore]
		public override string QuestHelperInfo
		{
			get
			{
				return ClassQuestHelperInfo(GetType().Name);
			}
		}

        public void Configure(PluralStringTerm questRequirements, bool runFTU, params KittyQuestCondition[] conditions)
        {
			this.runFTU = runFTU;
			
            // The count comes from the tier range. A Furniture condition below replaces it with 1.
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);
            if (questClass == QuestClasses.Character)
            {
                // If no quest giver was supplied but the quest class is a character quest, generate a random quest giver
                if (QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.None)
                {
                    QuestGiver = GetRandomQuestGiver(true);
                }
            }

            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Furniture)
                {
                    furnitureID = conditions[i].Value;

                    // Placing one specific item needs only a single placement, whatever count was
                    // drawn above.
                    numberRequired = 1;
                }
                else if (conditions[i].Type == KittyQuestCondition.ConditionType.FurnitureCategory)
                {
	                furnitureCategory = conditions[i].Value;
	                
                    // When placing a quest, if they specify a category of "any", we'll pick a random category.
                    if (string.IsNullOrEmpty(furnitureCategory) || furnitureCategory == "Any")
                    {
	                    // An empty or "Any" category becomes a random name from the
	                    // FurnitureSubCategories enum, with "Any" excluded. It is stored as a
	                    // string because OnFurniturePlaced compares it with
	                    // SubCategory.ToString().
	                    List<string> catNames = new List<string>(Enum.GetNames(typeof(ItemManager.FurnitureSubCategories)));
	                    catNames.Remove("Any");
	                    furnitureCategory = catNames.RandomItem<string>();
                    }
                }
            }

            // This runs after the loop because the text uses the furniture ID and category set
            // there.
            GenerateRequirementTerm(questRequirements);
        }

		protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(numberRequired);

            ReplaceCountAndCharacterTags();
            
            if (!string.IsNullOrEmpty(furnitureID))
            {
                // The {furniture} tag takes the ItemName of the shop item whose ItemId equals
                // furnitureID.
                ReplaceRequirementStringTag("{furniture}", ItemManager.Instance.ShopItems.SingleOrDefault(x => x.ItemId == furnitureID).ItemName);
            }
            if (!string.IsNullOrEmpty(furnitureCategory))
            {
	            // The enum-style name gets spaces and is lowercased; for example, "WallDecor"
	            // becomes "Wall Decor" and then "wall decor".
	            string catString = furnitureCategory.AddSpacesToSentence(false);
                ReplaceRequirementStringTag("{category}", catString.ToLower());
            }
			
        }

		public override void OnStartQuest()
		{
			base.OnStartQuest();

			SubscribeToEvents();

			RunFTU();
		}

		/// <summary>
		/// A reloaded quest must resubscribe, because event handlers are not restored from saved
		/// data.
		/// </summary>
		public override void OnQuestLoaded()
		{
			base.OnQuestLoaded();
			
            SubscribeToEvents();

			RunFTU();
		}

		public override void OnEndQuest(bool wasCompleted)
		{
			ItemPlacement.Instance.onItemPlaced -= OnFurniturePlaced;

			base.OnEndQuest(wasCompleted);
			
			ClearFTU();
		}
		
		void SubscribeToEvents()
		{
			// Removing before adding keeps exactly one subscription, even if both start and load
			// run on the same quest.
			ItemPlacement.Instance.onItemPlaced -= OnFurniturePlaced;
			ItemPlacement.Instance.onItemPlaced += OnFurniturePlaced;
		}
		void OnFurniturePlaced(FurnitureItem furniture)
		{
			if (furniture == null)
			{
				return;
			}
			
			// An empty ID or category matches anything. Both filters must pass; for example, an
			// ID-only quest counts only that item, in any category.
			if (string.IsNullOrEmpty(furnitureID) || furniture.Data.ItemId == furnitureID)
			{
				if (string.IsNullOrEmpty(furnitureCategory) || furniture.Data.SubCategory.ToString() == furnitureCategory)
				{
					placed++;
					DataChanged();
                    if (runFTU)
                    {
                        // don't show tutorial if complete
                        if (IsComplete)
                        {
                            ClearFTU();
                        }
                        else
                        {
                            RunFTU();
                        }
                    }
				}
			}
		}

        public override string[] GetConditionalStrings()
        {
            // Returns null when no specific furniture is required, otherwise a one-element array
            // holding the ID.
            if (string.IsNullOrEmpty(furnitureID))
            {
                return null;
            }

            string[] conditionals = new string[1] { furnitureID };

            return conditionals;

        }

        void RunFTU()
        {
            // Both tutorial helpers return immediately when runFTU is false.
            if (!runFTU)
            {
                return;
            }
        }

        void ClearFTU()
        {
            if (!runFTU)
            {
                return;
            }
        }

	}
}
