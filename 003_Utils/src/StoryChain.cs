/*
 * Asset describing a multi-stage story: unlock requirements, an ordered array of links that each
 * pair a quest factory with character dialogue, and an end reward. Stages are indexes into that
 * array. StartStoryStage runs a stage's quest in the single quest slot named by
 * StoryChainController.QUEST_ID, and TriggerDialogue shows that stage's lines. RewardForCompletion
 * grants the end reward, either silently or with unlock panels, dialogue, reward claims placed on
 * screen and an analytics event. ChainContainsFindable tells whether a furniture item can be
 * earned anywhere in the chain.
 */
using UnityEngine;
using TorvaRa;
using TorvaRa.Quests;
using System;

[CreateAssetMenu( menuName = "KittyKeeper/StoryChain/New Story Chain", fileName = "New Story Chain.asset" )]
public class StoryChain : ScriptableObject
{
    [SerializeField]
    string id;
    [SerializeField]
	string displayName;
	[SerializeField]
	int minLevel;
	[SerializeField]
	LocationItem requiredLocation;
    [SerializeField]
    KittyItem[] requiredSpecials;

    /// <summary>
    /// Reward for finishing the chain; any item field left null is simply not granted.
    /// </summary>
    [Serializable]
	public struct StoryRewards
	{
        public DialoguePanel.DialogueCharacters rewardStringCharacter;
        public string rewardString;
        public string rewardDialogueTerm;
		public ScrapbookItem scrapbook;
		public ShopFurnitureItem furniture;
		public ShopHatItem hat;
		public Reward generalRewards;

        public string RewardDialogueText { get { return Translation.Get( rewardDialogueTerm ); } }
        /// <summary>
        /// Dialogue counts as present when either the raw string or the translation term is set;
        /// only when both are empty is it false.
        /// </summary>
        public bool HasRewardDialogue { get { return !( string.IsNullOrEmpty( rewardString ) && string.IsNullOrEmpty( rewardDialogueTerm ) ); } }
        public string RewardDialogueTerm { get { return rewardDialogueTerm; } }
    }

    [Serializable]
    public struct ChainLink
    {
        public KittyQuestFactory quest;
        public DialoguePanel.DialogueCharacters character;
        public DialogueComponent[] dialogue;
    }

    [SerializeField]
    ChainLink[] storyLinks;

    [SerializeField]
    StoryRewards reward;

    [SerializeField, Tooltip( "If specified, this furniture item will be used as the image on the overview page, overriding any other image selection." )]
    ShopFurnitureItem overrideFurnitureDisplay;
    
    [SerializeField]
    bool canTriggerNaturally =  true;

    public string ID { get { return id; } }
    /// <summary>
    /// The translation key pattern is filled with the asset's name, not with the id field.
    /// </summary>
    public string DisplayName { get { return Translation.Get( "StoryChains/{0}/DisplayName", this.name ); } }
    public int MinLevel { get { return minLevel; } }
    public ChainLink[] StoryLinks { get { return storyLinks; } }
    public bool CanTriggerNaturally { get { return canTriggerNaturally; } }
    public StoryRewards Reward { get { return reward; } }
    public ShopFurnitureItem OverrideFurnitureDisplay { get { return overrideFurnitureDisplay; } }


    public int ChainLength
    {
        get { return storyLinks.Length; }
    }

    public bool HasStage( int stage )
    {
        // Valid stages run from 0 to Length minus one; with three links, both stage 3 and stage -1
        // give false.
        return stage >= 0 && stage < storyLinks.Length;
    }

    /// <summary>
    /// Checks run in order: player level, ownership of the required location, presence of each
    /// required special kitty in the player's collection, and finally whether the first link's
    /// quest can be generated, which expects at least one link.
    /// </summary>
    public bool CanRunStoryChain()
    {
        if( PlayerLevel.Instance.Level < minLevel )
            return false;

        if( requiredLocation != null )
        {
            if( LocationInventory.Instance.ContainsItem( requiredLocation.Id ) == false )
                return false;
        }

        for( int i = 0; i < requiredSpecials.Length; ++i )
        {
            if( PlayerKitties.Instance.GetKitty( requiredSpecials[i].Attributes.catId ) == null )
                return false;
        }

        if (storyLinks[0].quest.CanGenerateQuest() == false)
        {
            return false;
        }


        return true;
    }

	public bool StartStoryStage( int stage )
	{
		if( HasStage( stage ) )
		{
            KittyQuestFactory factory = storyLinks[stage].quest;

            // Only one story quest can exist under the shared ID, so a leftover quest is cancelled
            // without skipping before the new quest takes the slot.
            var existingQuest = Singleton<KittyQuestManager>.Instance.Quests.GetQuest( StoryChainController.QUEST_ID );
            if( existingQuest != null )
            {
                MKLog.Log( "Cancelling without skip to push through pending story chain quest.", "yellow" );
                Singleton<KittyQuestManager>.Instance.CancelWithoutSkipping( StoryChainController.QUEST_ID );
            }

            long newQuestID = Singleton<KittyQuestManager>.Instance.Quests.StartQuest( storyLinks[stage].quest.GenerateQuest(), StoryChainController.QUEST_ID );
            
            // -1 is StartQuest's failure value; the method returns true for any other ID.
            if( newQuestID == -1 )
            {
				MKLog.Log( "Story chain quest failed to start.", "red" );
            }
            else
            {
				MKLog.Log( "Story chain quest started.", "green" );
			}	

			return newQuestID != -1;
		}

		return false;
	}

	public void TriggerDialogue( int stage, DialoguePanel.DialogueCompleteDelegate onComplete )
	{
		if( HasStage( stage ) )
		{
            // Dialogue is shown only when the stage has at least one line and its first line has
            // text; otherwise onComplete is not invoked by this method.
            if (storyLinks[stage].dialogue != null && storyLinks[stage].dialogue.Length > 0 &&
         storyLinks[stage].dialogue[0].HasText)
                Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue( storyLinks[stage].character,
				storyLinks[stage].dialogue, onComplete ); 
		}
	}

	public void RewardForCompletion( bool silent=false )
	{
        // Silent mode grants the same items without panels, audio or analytics, and claims the
        // general rewards at the origin with false as the last argument.
        if (silent)
        {
            if (reward.scrapbook != null)
            {
                ScrapbookInventory.Instance.AddItem(reward.scrapbook.ID);
            }
            if (reward.furniture != null)
            {
                ItemManager.Instance.SetItemOwned(reward.furniture, 1, false);
            }
            if (reward.hat != null)
            {
                HatManager.Instance.SetHatUnlocked(reward.hat);
                HatManager.Instance.IncreaseHatOwned(reward.hat);
            }
            for (int i = 0; i < reward.generalRewards.Rewards.Count; ++i)
            {
                reward.generalRewards.Claim(i, Vector3.zero, false);
            }
        }
        else
        {
            //AUDIO
            MKAudioManager.Play("StoryComplete", Utils.SoundLibraries.Sounds);
            UnlockSpecialPanel unlockPanel = null;
            if (reward.furniture != null)
            {
                // The unlock panel is a fresh copy of the managed panel, parented under the scalar
                // parent. It is not shown here; it is shown from the reward dialogue callback
                // below.
                unlockPanel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
                unlockPanel.ConfigureShopItem(reward.furniture, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), false, true, false);
            }
            if (reward.hat != null)
            {
                unlockPanel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
                unlockPanel.ConfigureHatItem(reward.hat, false, string.Empty);
            }
            // The scrapbook branch and the reward dialogue are exclusive: when a scrapbook item is
            // set, the dialogue below is not shown.
            if (reward.scrapbook != null)
            {
                ScrapbookInventory.Instance.AddItem(reward.scrapbook.ID);
                CollectableInfoPanel panel = Singleton<PanelManager>.Instance.GetPanel<CollectableInfoPanel>();
                if (panel != null)
                {
                    panel.Configure(reward.scrapbook);
                }
            }
            // Story Moment text at end of Chain
            else if (reward.HasRewardDialogue)
            {
                var dp = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
                dp.ShowDialogue(reward.rewardStringCharacter, 
                    new DialogueComponent() { text=reward.RewardDialogueText, term=reward.RewardDialogueTerm, expression = DialoguePanel.Expressions.Neutral },
                    new DialoguePanel.DialogueCompleteDelegate(() => 
                    {
                        if (unlockPanel!=null)
                        {
                            unlockPanel.Show();
                        }
                    }));
            }
            // The default claim point is the screen centre, so a 1080 by 1920 screen gives (540,
            // 960, 0). If the story quest's cell is found, its world position is projected to the
            // screen with the canvas camera, or with the main camera when the canvas has none.
            Vector3 at = new Vector3(Screen.width, Screen.height, 0.0f) * 0.5f;
            var cell = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().GetQuestCell(StoryChainController.QUEST_ID);
            if (cell != null)
            {
                var canvas = MKExtensions.GetComponentInParent<Canvas>(cell.transform, true);
                var camera = canvas.worldCamera ?? Camera.main;
                at = camera.WorldToScreenPoint(cell.transform.position);
                at.z = 0f;
            }

            for (int i = 0; i < reward.generalRewards.Rewards.Count; ++i)
            {
                reward.generalRewards.Claim(i, at);
            }

            // Report Analytics for story complete
            var evt = new System.Collections.Generic.Dictionary<string, object>();
            evt.Add("story_name", this.ID);
            MKAnalytics.ReportKittyEvent("story_complete", evt);
        }

        
	}
    
	public bool ChainContainsFindable( ShopFurnitureItem findable )
	{
		// A link counts when it is a furniture-acquire quest that requires the item or when its
		// quest gives the item as a reward; the end reward is checked last.
		foreach( ChainLink link in storyLinks )
		{
			if( link.quest is AcquireFurnitureQuestFactory &&
                ( link.quest as AcquireFurnitureQuestFactory ).HasFurnitureCondition( findable.ItemId ) )
			{							
				return true;
			}
            else if( link.quest.ContainsFurnitureReward( findable ) )
            {
                return true;
            }
		}
        if( reward.furniture != null && reward.furniture == findable )
        {
            return true;
        }
		return false;
	}

    public string GetBulletPointString( int stage )
    {
        // Reads term index 1 of the stage's quest requirements; the stage is not range-checked
        // here.
        return storyLinks[stage].quest.QuestRequirements.GetTerm( 1 );
    }
}
