/*
 * Builds and runs a quest in which the player hands over a set amount of coins or gems. The
 * factory asset creates a CurrencyRequestQuest, applies the shared setup through CommonConfigure,
 * then calls Configure with its own useGems flag, so each asset fixes the currency kind. Configure
 * must run after CommonConfigure because it reads tier for the random amount and QuestGiver, and
 * builds the requirement text from NumberRequired. TryDonate checks the balance. Only the delegate
 * it hands to the donation panel takes the currency and sets donated, which is what Progress
 * reports.
 */
using TorvaRa;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = KittyQuestFactory.menuNameLocation + "Currency Request", fileName = "CurrencyRequestQuestFactory.asset")]
public class CurrencyRequestQuestFactory : KittyQuestFactory
{
    // Serializable fields introduced in base colliding with serializable fields in derived requires new keyword for derived serialized field 20180503
    [SerializeField] new private bool useGems;

    public override KittyQuest GenerateQuest()
    {
        CurrencyRequestQuest newQuest = new CurrencyRequestQuest();
        CommonConfigure(newQuest);
        newQuest.Configure(useGems, QuestRequirements, conditions);
        return newQuest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        // This is a type test only, so any quest of this nested type, including subclasses, counts
        // as coming from this factory, whichever asset built it.
        return quest is CurrencyRequestQuest;
    }

    [System.Serializable]
    public class CurrencyRequestQuest : KittyQuest
    {
        /// <summary>
        /// Json.NET writes this private field because of JsonProperty, and Unity serializes it too,
        /// so the chosen currency kind survives a save and a load.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        new private bool useGems;

        [JsonIgnore]
        private bool UseGems
        {
            get
            {
                return useGems;
            }
        }

        /// <summary>
        /// Stays 0 until the donation delegate sets it to NumberRequired, so progress jumps from 0
        /// straight to 1.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        new private int donated;

        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }
                else
                {
                    // Example: 0 donated of 50 gives 0; after the delegate runs, donated is 50,
                    // giving 1. Clamp01 keeps the result within 0 to 1.
                    return Mathf.Clamp01((float)donated / (float)NumberRequired);
                }
            }

        }

        public override string QuestName
        {
            get
            {
                return ClassQuestName(GetType().Name);// "CurrencyRequestQuest"
            }
        }

        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        public void Configure(bool useGems, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Unity's integer Random.Range excludes the maximum, so RequiredMin 10 and RequiredMax
            // 20 yield 10 to 19.
            NumberRequired = Random.Range(tier.RequiredMin, tier.RequiredMax);
            this.useGems = useGems;

            // A giver that is already set is kept; only a giver of type None is replaced by a
            // random one.
            if(QuestGiver.type == QuestGiverItem.QuestGiverType.None)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }

            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);                       // eg. {request}
            // The base helper fills the count and character tags before the currency tag is
            // replaced.
            ReplaceCountAndCharacterTags();
            // The tag becomes the coin or gem text, plural when more than one is asked for.
            ReplaceRequirementStringTag("{currency}", Utils.IconAndText.CurrencyText(useGems, NumberRequired > 1));
        }

        public void TryDonate()
        {
            // Example: asking 50 coins with 30 held gives a deficit of 20, which the message
            // shows; zero or less means the player can pay.
            int deficit = numberRequired - (useGems ? PlayerCurrency.Instance.Gems.Value : PlayerCurrency.Instance.Coins.Value);
            if (deficit > 0)
            {
                MessagePanel mp = MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, new string[] { Translation.Get("Panels/Common/Term/OhNo!"), string.Format(Translation.Get(GetDeficitMessageTerm(GetType().Name)), deficit, Utils.IconAndText.CurrencyText(useGems, (NumberRequired > 1), true)) });
                mp.Show();
            }
            else
            {
                CharacterItem character = CharacterManager.GetCharacter(QuestGiver.identifier);

                Sprite currencyImage = SpriteManager.GetPreloadedSprite(useGems ? "MainGem" : "MainCoin");
                CharacterMessagePanel mp = CharacterMessagePanel.ShowDonationMessage(ManagedSprite.GetParameterWrapper(character),
                    string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), character.Name, NumberRequired, Utils.IconAndText.CurrencyText(useGems, NumberRequired > 1)), new ManagedSprite.ParameterWrapper(currencyImage, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite), numberRequired);
                // Currency is taken and donated is set only inside this delegate, so nothing
                // changes until the panel invokes it.
                mp.SetMessageDelegate(delegate ()
                {
                    if(useGems)
                    {
                        PlayerCurrency.Instance.Gems.Value -= NumberRequired;
                    }
                    else
                    {
                        PlayerCurrency.Instance.Coins.Value -= NumberRequired;
                    }
                    donated = NumberRequired;
                    DataChanged();
                });
            }
        }

        public override string[] GetConditionalStrings()
        {
            // Configure ignores the conditions it receives, so there are none to report.
            return null;
        }
    }
}
