/*
 * Builds a random cat bio from interest, personality, food and toy lists, but lets active quests
 * force the interest or personality. A trait is forced when an active quest asks for it and the
 * player's collection holds fewer than three cats that satisfy that quest. Personality is also
 * forced outright for players with zero or one Common cat.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatBioManager : ScriptableObject
{
    private const int MIN_CONDITION_MEET_COUNT = 3;
    
    public List<string> genders;

    public List<string> interests;

    public List<string> personalities;

    public List<string> favouriteFoods;

    public List<string> favouriteToys;

    public Bio GenerateBio()
    {
        // A value forced by a quest wins, and null or empty falls back to a random pick.
        // Random.Range with ints excludes its upper bound, so every index drawn is valid. Food and
        // toy are always random.
        string interest = GetForcedInterest();
        if (string.IsNullOrEmpty(interest))
        {
            interest = interests[UnityEngine.Random.Range(0, interests.Count)];
        }

        string personality = GetForcedPersonality();
        if (string.IsNullOrEmpty(personality))
        {
            personality = personalities[UnityEngine.Random.Range(0, personalities.Count)];
        }
        return new Bio(interest, personality, favouriteFoods[UnityEngine.Random.Range(0, favouriteFoods.Count)], favouriteToys[UnityEngine.Random.Range(0, favouriteToys.Count)]);
    }

    public string GetForcedInterest()
    {
        List<KittyQuest.ICatInterestConditioned> quests = Singleton<KittyQuestManager>.Instance.GetAllActiveQuestsOfType<KittyQuest.ICatInterestConditioned>();
        foreach (var quest in quests)
        {
            if (string.IsNullOrEmpty(quest.CatInterest))
            {
                continue;
            }

            // Counting stops once three valid cats are found, because only reaching the threshold
            // matters. Example: two valid cats leave meetCount at 2, so this quest's interest is
            // returned.
            int meetCount = 0;
            foreach (var catAttributes in PlayerKitties.Instance.CatCollection)
            {
                if (quest.IsCatValid(catAttributes) && ++meetCount >= MIN_CONDITION_MEET_COUNT)
                {
                    break;
                }
            }

            if (meetCount >= MIN_CONDITION_MEET_COUNT)
            {
                continue;
            }

            // The first quest in list order that is still short of cats decides the interest. If
            // every quest is already satisfied or has no interest set, null is returned.
            return quest.CatInterest;
        }

        return null;
    }

    public string GetForcedPersonality()
    {
        // The Common-cat count is checked before any quest, so these fixed personalities take
        // precedence over quest conditions.
        int collectionCommonQuantity = PlayerKitties.Instance.GetCollectionWithRarity(KittyController.Rarity.Common, false, false).Count;
        // Special cases for when player has 0 or 1 common cats in collection
        if (collectionCommonQuantity == 0)
        {
            return "Smart";
        }
        if (collectionCommonQuantity == 1)
        {
            return "Confident";
        }

        List<KittyQuest.IPersonalityConditioned> quests = Singleton<KittyQuestManager>.Instance.GetAllActiveQuestsOfType<KittyQuest.IPersonalityConditioned>();
        foreach (var quest in quests)
        {
            if (string.IsNullOrEmpty(quest.PersonalityTrait))
            {
                continue;
            }

            // Same threshold rule as GetForcedInterest, applied here to personality quests.
            int meetCount = 0;
            foreach (var catAttributes in PlayerKitties.Instance.CatCollection)
            {
                if (quest.IsCatValid(catAttributes) && ++meetCount >= MIN_CONDITION_MEET_COUNT)
                {
                    break;
                }
            }

            if (meetCount >= MIN_CONDITION_MEET_COUNT)
            {
                continue;
            }

            return quest.PersonalityTrait;
        }

        return null;
    }
}
