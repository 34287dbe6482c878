/*
 * Defines a ScriptableObject asset for a dialogue character, whose editor-set fields are exposed
 * through read-only properties. The introduction text and both sprites are not stored on the
 * asset. They are derived from the asset's Unity object name, not from fullName, into a
 * translation term or a Resources path. Because of this, renaming the asset changes those lookups
 * but leaves ID untouched. Each flavour text entry pairs a flavour type with quest string data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Character Item.asset", menuName = "KittyKeeper/CharacterItems/Character")]
public class CharacterItem : ScriptableObject
{
    [System.Serializable]
    public enum CustomFlavourType { Exploration }

    [System.Serializable]
    public struct CustomFlavourText
    {
        public CustomFlavourType type;
        public QuestStrings.StringItem requirementString;
        public PluralStringTerm questRequirements;

        /// <summary>
        /// Returns only requirementString; questRequirements has no accessor on this struct.
        /// </summary>
        public QuestStrings.StringItem Requirements
        {
            get
            {
                return requirementString;
            }
        }
    }

    [Tooltip("This is a Unique ID")]
    [SerializeField]
    [Header("In Game Details")]
    private string fullName;
    [SerializeField]
    private string displayName;
    [SerializeField]
    private string introduction;

    [SerializeField]
    private DialoguePanel.DialogueCharacters dialogueCharacter;

    [SerializeField]
    private string location;

    [SerializeField]
    private List<CustomFlavourText> flavourText;


    #region Properties
    /// <summary>
    /// ID comes from the serialized fullName, while the term and sprite paths below use the asset's
    /// object name.
    /// </summary>
    public string ID
    {
        get
        {
            return fullName;
        }
    }

    public string Name
    {
        get
        {
            return displayName;
        }
    }

    public string IntroductionTerm
    {
        get
        {
            // For an asset named "abc" this gives "Characters/abc/Introduction", which
            // Introduction then translates.
            return string.Format("Characters/{0}/Introduction", name);
        }
    }

    public string Introduction
    {
        get
        {
            return Translation.Get(IntroductionTerm);
        }
    }

    public DialoguePanel.DialogueCharacters DialogueCharacter
    {
        get
        {
            return dialogueCharacter;
        }
    }

    public string Location
    {
        get
        {
            return location;
        }
    }

    public Sprite Sprite
    {
        get
        {
            // For an asset named "abc" this loads "DialogueCharacters/abc", and the thumbnail
            // below loads "DialogueCharacters/Thumbs/abc_Thumb".
            return SpriteManager.GetResourceSprite("DialogueCharacters/" + name);
        }
    }

    public Sprite SpriteThumbnail
    {
        get
        {
            return SpriteManager.GetResourceSprite("DialogueCharacters/Thumbs/" + name + "_Thumb");
        }
    }

    public List<CustomFlavourText> FlavourText
    {
        get
        {
            return flavourText;
        }
    }
    #endregion
}
