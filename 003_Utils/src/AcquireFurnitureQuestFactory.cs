/*
 * Builds quests that ask the player to own one furniture item, and tracks whether they do.
 * GenerateQuest first checks that the chosen item pool is not empty. It then creates an
 * AcquireFurnitureQuest, runs the shared CommonConfigure and then Configure, which takes the item
 * id from a Furniture condition or picks one at random from the findable or purchasable pool.
 * Progress is either 0 or 1, read from the owned flag. That flag is set by the onItemOwned event
 * while the quest runs, or by asking ItemManager when Progress is read. The subscription is added
 * on start or load and removed on end.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

//=========================================================================
// 
// Allows a Quest for acquiring furniture to be generated at run-time.
// 
//=========================================================================
[CreateAssetMenu (menuName = "KittyKeeper/Quests/AcquireFurniture", fileName = "AcquireFurnitureQuestFactory.asset")]
public class AcquireFurnitureQuestFactory : KittyQuestFactory
{
	/// <summary>
	/// Chooses which ItemManager pool Configure picks from and which pool CanGenerateQuest requires
	/// to be non-empty.
	/// </summary>
	public enum AcquisitionType
	{
		Find,
		Purchase
	}

	[System.Serializable]
	public class AcquireFurnitureQuest : KittyQuest
	{
		/// <summary>
		/// Both fields carry Unity and JSON serialization attributes, so the chosen item and its
		/// ownership are kept across saves.
		/// </summary>
		[SerializeField, JsonProperty]
		string furnitureID;

		[JsonProperty, SerializeField]
		bool owned;

		[JsonIgnore]
		public string FurnitureID
		{
			get { return furnitureID; }
		}

		[JsonIgnore]
		public override float Progress 
		{ 
			get 
			{ 
				// Once owned is true it is never re-queried, so the quest stays complete even if
				// ownership is later reported false.
				if (forceComplete)
					return 1.0f;

				if (!owned)
					owned = ItemManager.Instance.GetItemOwned(furnitureID);

				return owned ? 1.0f : 0.0f; 
			} 
		}

		[JsonIgnore]
		public override string QuestName
		{
			get
			{
				return ClassQuestName (GetType().Name);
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

		public void Configure (AcquisitionType acquisitionType, PluralStringTerm questRequirements, params KittyQuestCondition [] conditions)
		{
			NumberRequired = 1;

			// Every condition is scanned, so when several Furniture conditions are given, the last
			// one's value becomes the item.
			for (int i = 0; i < conditions.Length; ++i)
			{
				if (conditions [i].Type == KittyQuestCondition.ConditionType.Furniture)
				{
					furnitureID = conditions [i].Value;
				}
			}

			// A random item is drawn only when no Furniture condition supplied an id. Find uses
			// AllFindableItems with the same arguments as CanGenerateQuest; Purchase passes (true,
			// true) here but (true, false) in CanGenerateQuest.
			if (string.IsNullOrEmpty(furnitureID))
			{
				List<ShopItem> possibleAcquisitions = new List<ShopItem>();

				switch (acquisitionType)
				{
					case AcquisitionType.Find:
						possibleAcquisitions = ItemManager.Instance.AllFindableItems(true, true, true, false, true);
						break;
					case AcquisitionType.Purchase:
						possibleAcquisitions = ItemManager.Instance.AllPurchasableItems(true, true);
						break;
				}
				
				var item = possibleAcquisitions.RandomItem ();
				furnitureID = item.ItemId;
			}

			// Only Character-class quests get a giver here, and only when none is assigned yet, so
			// a giver set by CommonConfigure is kept.
			if (questClass == QuestClasses.Character)
			{
				// randomize quest giver
				if (QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.None)
				{
					QuestGiver = GetRandomQuestGiver (false, true);
				}
			}

			// This runs after furnitureID is settled because GenerateRequirementTerm substitutes
			// that item's name for the {furniture} tag.
			GenerateRequirementTerm(questRequirements);
			// Only Find quests record existing ownership at creation, so an already-owned findable
			// item starts complete. Purchase quests leave owned false here, but Progress still
			// asks ItemManager when it is read.
			if (acquisitionType == AcquisitionType.Find)
			{
				ShopItem acquisitionItem = ItemManager.Instance.ShopItems.SingleOrDefault(x => x.ItemId == furnitureID);
				owned = ItemManager.Instance.GetItemOwned(acquisitionItem);
			}
		}

		protected override void GenerateRequirementTerm (PluralStringTerm pluralStringTerm, params object [] parameters)
		{
			// NumberRequired was set to 1 in Configure, so this selects the term's form for a
			// count of one.
			requirementString = pluralStringTerm.GetTerm (NumberRequired);
			if (!string.IsNullOrEmpty(furnitureID))
			{
				// SingleOrDefault throws if two shop items share the id.
				ShopItem shopItem = ItemManager.Instance.ShopItems.SingleOrDefault (x => x.ItemId == furnitureID);
				ReplaceRequirementStringTag("{furniture}", shopItem.ItemName);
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
			ItemManager.Instance.onItemOwned -= OnItemOwned;

			base.OnEndQuest(wasCompleted);
		}

		/// <summary>
		/// The handler is removed before it is added, so calling this from both OnStartQuest and
		/// OnQuestLoaded leaves exactly one subscription.
		/// </summary>
		void SubscribeToEvents()
		{
			// subscribe to events we are listening for to track completion
			ItemManager.Instance.onItemOwned -= OnItemOwned;
			ItemManager.Instance.onItemOwned += OnItemOwned;
		}

		void OnItemOwned (ShopItem item)
		{
			// Events for other items are ignored. A match sets owned and reports the change
			// through DataChanged.
			if (item.ItemId == furnitureID)
			{
				owned = true;

				// notify our data has changed
				DataChanged (true);
			}
		}

		//
		// Return the results of what's applicable for the quest.  This normally just calls
		// the super, but often the last action/click will be a reward or something.  Allow
		// conditions to pass this down to it.
		//
		public override string [] GetConditionalStrings ()
		{
			// The only conditional string is the target furniture id.
			return new string [] { furnitureID };
		}
	}
	
	
	[SerializeField, Tooltip("If randomly selecting an item, this will determine what items to select from.")]
	AcquisitionType acquisitionType;

	//=========================================================================
	public override KittyQuest GenerateQuest ()
	{
		// Returns null when the base checks fail or the configured pool is empty.
		if (!CanGenerateQuest())
		{
			return null;
		}

		AcquireFurnitureQuest quest = new AcquireFurnitureQuest ();
		CommonConfigure (quest);
		quest.Configure(acquisitionType, QuestRequirements, conditions);

		// A quest that ended up with no item id is discarded and null is returned.
		return string.IsNullOrEmpty(quest.FurnitureID) ? null : quest;
	}
	
	//=========================================================================
    public override bool CanGenerateQuest(int playerLevel = -1)
	{
        if (!base.CanGenerateQuest(playerLevel))
        {
			return false;
        }

		// Requires at least one candidate in the pool matching acquisitionType.
		if (acquisitionType == AcquisitionType.Purchase)
		{
			return ItemManager.Instance.AllPurchasableItems(true, false).Count > 0;
		} else
		{
			return ItemManager.Instance.AllFindableItems(true, true, true, false, true).Count > 0;
		}
	}

	//=========================================================================
	public override bool IsQuestFromFactory(KittyQuest quest)
	{
		return quest is AcquireFurnitureQuest;
	}

	//=========================================================================
	public override KittyQuest.KittyQuestCondition.ConditionType [] GetSupportedConditionTypes ()
	{
		return new KittyQuest.KittyQuestCondition.ConditionType [] 
			{ 
				KittyQuest.KittyQuestCondition.ConditionType.Furniture
			};
	}

	//=========================================================================
	// Allow outside quest cards to know about this.
	//
	public bool HasFurnitureCondition (string id)
	{
		// Compares ids with exact string equality against this factory's own conditions.
		for (int i = 0; i < conditions.Length; ++i)
		{
			if (conditions [i].Type == KittyQuest.KittyQuestCondition.ConditionType.Furniture && conditions [i].Value == id)
			{
				return true;
			}
		}

		return false;
	}
}
