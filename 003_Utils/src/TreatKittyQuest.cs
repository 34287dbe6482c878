/*
 * Holds a factory asset and the quest type for feeding treats to kitties. CanGenerateQuest adds
 * one check to the base check: any named Cat condition must refer to a kitty the player owns.
 * Configure picks a random treat count and takes assignedCat from the Cat condition. The quest
 * then counts KittyController treat events for the assigned kitty, or for any kitty when none is
 * assigned. completeTreatAnim chooses which event is counted: onTreatAnimationComplete when set,
 * onTreatGiven otherwise. catID is saved alongside so a reload can restore assignedCat.
 */
using System;
using System.Collections.Generic;
using JangleTools.UI.SelectableSystem;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/TreatFeed", fileName = "TreatKittyQuestFactory.asset")]
public class TreatKittyQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Chooses whether a treat counts when given or only after its animation finishes.
    /// </summary>
    [SerializeField]
    private bool completeTreatAnim;
	
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
        {
            return null;
        }

        TreatKittyQuest newQuest = new TreatKittyQuest();
        CommonConfigure(newQuest);

        newQuest.Configure(completeTreatAnim, QuestRequirements, conditions);

        return newQuest;
    }

	public override bool IsQuestFromFactory(KittyQuest quest)
	{
		return quest is TreatKittyQuest;
	}

    /// <summary>
    /// playerLevel is passed unchanged to the base check, which decides first.
    /// </summary>
    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (!base.CanGenerateQuest(playerLevel))
        {
            return false;
        }

        
        for (int i = 0; i < conditions.Length; i++)
        {
            switch (conditions[i].Type)
            {
                case KittyQuest.KittyQuestCondition.ConditionType.Cat:
                    // We need to know whether our conditions have a cat which is presently owned.
                    if (!string.IsNullOrEmpty(conditions[i].Value))
                    {
                        if (PlayerKitties.Instance.GetKitty(conditions[i].Value) == null)
                        {
                            // One named kitty that is not owned blocks generation of the whole
                            // quest.
                            return false;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        return true;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return( new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Cat
        });
    }

	[Serializable]
	public class TreatKittyQuest : KittyQuest
    {
	    [JsonProperty]
	    [SerializeField]
	    private int treatsFed = 0;
	    
	    [JsonProperty]
	    [SerializeField]
	    private string catID;

	    /// <summary>
	    /// Saved with the quest, so a reloaded quest subscribes to the same event it started with.
	    /// </summary>
	    [SerializeField]
	    [JsonProperty]
	    private bool completeTreatAnim;


	    [JsonIgnore]
	    public override float Progress
		{
			get
			{
				if (forceComplete)
				{
					return 1.0f;
				}
				// Worked example: 3 treats of 5 required gives 0.6, and extra treats are clamped
				// to 1.
				return Mathf.Clamp01((float)treatsFed / (float)NumberRequired);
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

        public void Configure(bool completeTreatAnim, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
	        this.completeTreatAnim = completeTreatAnim;
	        
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);
            // Resets the count so a freshly configured quest always starts at zero.
            treatsFed = 0;
	        
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.Cat:
                        // If several Cat conditions are present, the last one sets assignedCat.
                        assignedCat = ProcessCondition(conditions[i]).Value;
                        break;
                    default:
                        break;
                }
            }

            GenerateRequirementTerm(questRequirements);
        }

		protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);

            ReplaceCountAndCharacterTags();
            
            if (!string.IsNullOrEmpty(assignedCat))
            {
                CustomKittyAttributes kitty = PlayerKitties.Instance.GetKitty(assignedCat);

                // Generation already checked that this kitty is owned, so it is looked up here by
                // ID for its Name.
                ReplaceRequirementStringTag("{cat}", kitty.Name);
				
            }
        }

		public override void OnStartQuest()
		{
			base.OnStartQuest();

			SubscribeToPhotoEvents();
		}
		public override void OnQuestLoaded()
		{
			base.OnQuestLoaded();

            // Restores the kitty from catID, which TreatTrigger saves, when assignedCat comes back
            // empty after a load.
            if (string.IsNullOrEmpty(assignedCat) && !string.IsNullOrEmpty(catID))
            {
                assignedCat = catID;
            }

			SubscribeToPhotoEvents();
		}
		
		public override void OnEndQuest(bool wasCompleted)
		{
            if (completeTreatAnim)
            {
                // Must remove from the same event that SubscribeToPhotoEvents chose, which
                // completeTreatAnim decides.
                KittyController.onTreatAnimationComplete -= TreatTrigger;
            }
            else
            {
                KittyController.onTreatGiven -= TreatTrigger;
            }
            
			base.OnEndQuest(wasCompleted);
		}
		
		void SubscribeToPhotoEvents()
		{
            // Removing first prevents a double subscription, which would count each treat twice.
            if (completeTreatAnim)
            {
                KittyController.onTreatAnimationComplete -= TreatTrigger;
            }
            else
            {
                KittyController.onTreatGiven -= TreatTrigger;
            }
            if (completeTreatAnim)
			    KittyController.onTreatAnimationComplete += TreatTrigger;
            else
                KittyController.onTreatGiven += TreatTrigger;
		}

		void TreatTrigger(KittyController kitty)
		{
			if (kitty == null)
			{
				return;
			}
			
			// With no assigned kitty, any treated kitty counts. Otherwise only the kitty with a
			// matching catId counts.
			if (string.IsNullOrEmpty(assignedCat) || kitty.Attributes.catId == assignedCat)
			{
				// Copies assignedCat into the saved field; the copy is empty when any kitty
				// qualifies.
				catID = assignedCat;
				
				treatsFed++;
				DataChanged();
			}
		}
		
        public override string[] GetConditionalStrings()
        {
            List<string> conditionals = new List<string>();
            // Returns an empty array rather than null when no kitty is assigned.
            if (!string.IsNullOrEmpty(assignedCat))
            {
                conditionals.Add(assignedCat);
            }

            return conditionals.ToArray();
        }
	}

}
