/*
 * Holds a factory asset and the quest type for renovating the one room named by a Room condition.
 * Configure fixes the required count at 1 and stores the room ID. Progress is all or nothing. It
 * becomes complete when HouseController raises onRoomRenovated for that room, when ForceComplete
 * is called, or when a Progress read finds the room already renovated. The quest subscribes on
 * start or load and unsubscribes on end.
 */
using System;
using JangleTools.UI.SelectableSystem;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/RenovateRoomQuest", fileName = "RenovateRoomQuestFactory.asset")]
public class RenovateRoomQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
	    
        if (!CanGenerateQuest())
        {
            return null;
        }

        RenovateRoomQuest newQuest = new RenovateRoomQuest();
        CommonConfigure(newQuest);

        newQuest.Configure(QuestRequirements, conditions);

        return newQuest;
    }

	public override bool IsQuestFromFactory(KittyQuest quest)
	{
		return quest is RenovateRoomQuest;
	}


    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return (new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Room
        });
    }

	[Serializable]
	public class RenovateRoomQuest : KittyQuest
    {

		[SerializeField]
		[JsonProperty]
		private string roomID;
					
		[SerializeField]
		[JsonProperty]
		private bool renovated = false;
		
		[JsonIgnore]
		public override float Progress
		{
			get
			{
				if (forceComplete)
				{
					return 1.0f;
				}

				if (!renovated)
				{
					// While the quest is not yet renovated, each read asks HouseController. A room
					// renovated while no one was listening still counts, and once the result is
					// true it is kept.
					renovated = HouseController.Instance.GetRenovatedRoom(roomID);
				}
				
				return (renovated || forceComplete) ? 1.0f : 0.0f;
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



        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            NumberRequired = 1;
            for (int i = 0; i < conditions.Length; i++)
            {
                // If there are several Room conditions, the last one wins.
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Room)
                {
                    roomID = conditions[i].Value;
                }
            }
            if (string.IsNullOrEmpty(roomID))
            {
                // Only logs an error. Setup continues, and GenerateRequirementTerm then leaves
                // requirementString unset.
                Debug.LogError("RenovateRoomQuest set up without valid room condition specified, this quest type requires a valid room configuration.");
            }

            GenerateRequirementTerm(questRequirements);
        }

		protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
	        if (!string.IsNullOrEmpty(roomID))
	        {
			        // The room's display Name comes from HouseController and is passed to the
			        // term.
			        requirementString = pluralStringTerm.GetTerm(1, string.Empty, HouseController.Instance.GetRoom(roomID).Name);
	        }
        }

		public override void OnStartQuest()
		{
			base.OnStartQuest();
			SubscribeToEvents();
		}

		public override void OnQuestLoaded()
		{
			base.OnQuestLoaded();
			SubscribeToEvents();
		}

		public override void OnEndQuest(bool wasCompleted)
		{
			HouseController.Instance.onRoomRenovated -= OnRoomRenovated;
			base.OnEndQuest(wasCompleted);
		}
		
		void SubscribeToEvents()
		{
			// Removing before adding stops the handler from being attached twice across start and
			// load.
			HouseController.Instance.onRoomRenovated -= OnRoomRenovated;
			HouseController.Instance.onRoomRenovated += OnRoomRenovated;
		}
		
		void OnRoomRenovated(string roomID)
		{
			// The parameter shadows the field, so this.roomID is the quest's own room.
			if (this.roomID == roomID)
			{
				renovated = true;
				DataChanged();
			}
		}

		/// <summary>
		/// Marks the quest done without any renovation event, and notifies listeners through
		/// DataChanged.
		/// </summary>
		public void ForceComplete()
		{
			renovated = true;
			DataChanged();
		}

        public override string[] GetConditionalStrings()
        {
            return null;
        }

	}
}
