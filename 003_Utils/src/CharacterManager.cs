/*
 * Keeps a serialized list of character entries on a scene object and answers lookups into it
 * through a static Instance. Awake registers only the first manager; the static lookups then read
 * that instance's Characters, which creates an empty list when none was serialized, and each
 * returns the first match or null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    [SerializeField]
    private List<CharacterItem> characters;

    public List<CharacterItem> Characters
    {
        get
        {
            if (characters == null)
            {
                characters = new List<CharacterItem>();
            }

            return characters;
        }
    }
    public static CharacterManager Instance { get; private set; }

    private void Awake()
    {
        // A later manager leaves the existing Instance untouched, so every lookup keeps reading
        // the first manager's list.
        if (Instance != null)
            return;
        Instance = this;
    }

    public CharacterItem GetCharacterItemForDialogueCharacter(DialoguePanel.DialogueCharacters dialogueCharacter)
    {
        foreach (CharacterItem character in characters)
        {
            if(character != null && character.DialogueCharacter == dialogueCharacter)
            {
                return character;
            }
        }
        return null;
    }

    public static CharacterItem GetCharacter(string identifier)
    {
        // Returns null before searching when the identifier is null or empty, no instance is
        // registered, or the list is empty; otherwise returns the first entry whose ID equals the
        // identifier with a case-sensitive string comparison.
        if (string.IsNullOrEmpty(identifier) || Instance == null || Instance.Characters.Count < 1)
            return null;
        return Instance.Characters.FirstOrDefault(character => character.ID == identifier);
    }

    /// <summary>
    /// Get the character with the specified validation.
    /// </summary>
    /// <param name="validation">Validation.</param>
    public static CharacterItem GetCharacter(System.Func<CharacterItem, bool> validation)
    {
        var characters = Instance.Characters;
        if (characters == null || characters.Count < 1)
            return null;
        return characters.FirstOrDefault(validation);
    }

    /// <summary>
    /// Gets the character with location identifier.
    /// </summary>
    /// <returns>The character with location identifier.</returns>
    /// <param name="locationID">Location I.</param>
    public static CharacterItem GetCharacterWithLocationID(string locationID)
    {
        if (string.IsNullOrEmpty(locationID))
            return null;

        var characters = Instance.Characters;
        if (characters == null || characters.Count < 1)
            return null;
        var character = characters.FirstOrDefault(character1 => character1.Location == locationID);
        // When no character has that location, the error is logged and a lookup by a fixed default
        // identifier is used instead, which itself yields null if that ID is not in the list.
        if (character == null)
        {
            Debug.LogError($"Unable to locate character with location: {locationID}. Loading default Character");
            character = GetCharacter("Rachel Goodall");
        }

        return character;
    }
}
