/*
 * Generates random cat names from gendered and neutral word lists, and from themed lists for
 * special cats. A name is either a lone middle word or a prefix, middle and suffix combined in a
 * randomly chosen style. Names longer than the configured character limit are regenerated.
 * FindProfanity scans the general word lists with ProfanityFilter and writes the flagged entries
 * to a text file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

public class NamesManager : ScriptableObject
{
    private enum Styles
    {
        PreMiddlePost,
        PreMiddle,
        MiddlePost,
        Middle,
        Count
    }

    public List<string> neutralPre;

    public List<string> malePre;

    public List<string> femalePre;

    public List<string> neutralMiddle;

    public List<string> maleMiddle;

    public List<string> femaleMiddle;

    public List<string> post;

    public List<string> poshCat;

    public List<string> dinosaurCat;

    public List<string> sharkCat;

    public List<string> donutCat;

    private Styles GetNameStyle()
    {
        // Enum.GetValues also returns Count, so it can be drawn too. It hits the default branch in
        // ApplyStyle and is formatted like PreMiddlePost, which gives that layout two chances in
        // five.
        Array values = Enum.GetValues(typeof(Styles));
        return (Styles)values.GetValue(UnityEngine.Random.Range(0, values.Length));
    }

    private string GetRandomName(List<string> names)
    {
        if (names == null || names.Count == 0)
        {
            return null;
        }

        int index = UnityEngine.Random.Range(0, names.Count);
        return names[index];
    }

    private bool HasConnectedSuffix(string suffix)
    {
        if(string.IsNullOrEmpty(suffix))
        {
            return false;
        }

        // A suffix starting with a comma or hyphen is joined without a space. For example, middle
        // A and suffix -B give A-B rather than A -B.
        return suffix.StartsWith(",") || suffix.StartsWith("-");
    }

    public string ApplyStyle(string prefix, string middle, string suffix)
    {
        switch (GetNameStyle())
        {
            case Styles.PreMiddlePost:
            default:
                return string.Format(HasConnectedSuffix(suffix) ? "{0} {1}{2}" : "{0} {1} {2}", prefix, middle, suffix);
            case Styles.PreMiddle:
                return string.Format("{0} {1}", prefix, middle);
            case Styles.MiddlePost:
                return string.Format(HasConnectedSuffix(suffix) ? "{0}{1}" : "{0} {1}", middle, suffix);
            case Styles.Middle:
                return string.Format("{0}", middle);
        }
    }

    private string ValidNameDescription(bool valid, string name)
    {
        return string.Format("Valid name?: {0} = [{1}, {2}]", valid, name, name.Length);
    }

    private string SetName(List<string> totalPre, List<string> totalMiddle)
    {
        // Range(0, 100) yields 0 to 99, so a MiddleNameChance of 30 matches 31 of the 100 values
        // and returns just a middle word. Otherwise all three parts are drawn and styled, though
        // the chosen style may drop some of them.
        if (UnityEngine.Random.Range(0, 100) <= PlayerDataManager.Instance.NameManager.MiddleNameChance)
        {
            return GetRandomName(totalMiddle);
        }

        return ApplyStyle(GetRandomName(totalPre), GetRandomName(totalMiddle), GetRandomName(post));
    }

    public string GenerateName(KittyController.Gender gender)
    {
        List<string> totalPre = new List<string>();
        List<string> totalMiddle = new List<string>();
        // Only Male and Female fill the pools; any other gender leaves both lists empty.
        switch (gender)
        {
            case KittyController.Gender.Male:
                totalPre = malePre.Concat(neutralPre).ToList();
                totalMiddle = maleMiddle.Concat(neutralMiddle).ToList();
                break;
            case KittyController.Gender.Female:
                totalPre = femalePre.Concat(neutralPre).ToList();
                totalMiddle = femaleMiddle.Concat(neutralMiddle).ToList();
                break;
        }

        string name = SetName(totalPre, totalMiddle);
        bool isValid = name.Length <= PlayerDataManager.Instance.NameManager.CharacterLimit;
        Debug.LogFormat(ValidNameDescription(isValid, name));
        // An over-long name triggers a fresh attempt by recursion, which repeats until a name fits
        // the limit.
        return isValid ? name : GenerateName(gender);
    }

    public string GeneratePoshCatName()
    {
        return GetRandomName(poshCat);
    }

    public string GenerateDinosaurCatName()
    {
        return GetRandomName(dinosaurCat);
    }

    public string GenerateSharkCatName()
    {
        return GetRandomName(sharkCat);
    }

    public string GenerateDonutCatName()
    {
        return GetRandomName(donutCat);
    }

    public void FindProfanity()
    {
        List<string> profaneNames = new List<string>();

        profaneNames.AddRange(FindNamesContainingProfanity(neutralPre));
        profaneNames.AddRange(FindNamesContainingProfanity(malePre));
        profaneNames.AddRange(FindNamesContainingProfanity(femalePre));
        profaneNames.AddRange(FindNamesContainingProfanity(neutralMiddle));
        profaneNames.AddRange(FindNamesContainingProfanity(maleMiddle));
        profaneNames.AddRange(FindNamesContainingProfanity(femaleMiddle));
        profaneNames.AddRange(FindNamesContainingProfanity(post));

        // Overwrites the file at this project-relative path, one flagged name per line. The themed
        // special-cat lists are not scanned.
        File.WriteAllLines("Assets/_KittyKeeper_Common/DataItems/NamesWithProfanity.txt", profaneNames.ToArray());
    }

    private List<string> FindNamesContainingProfanity(List<string> names)
    {
        // Keeps the non-empty names for which ProfanityFilter.Check returns false.
        return names.Where(x => !string.IsNullOrEmpty(x) && !ProfanityFilter.Check(x)).ToList();
    }
}
