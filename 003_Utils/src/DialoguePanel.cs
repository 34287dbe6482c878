/*
 * Queues dialogue requests and plays them one at a time in this panel. Each request carries its
 * lines, a speaker name, a portrait source, a completion callback and a modal flag. Adding one
 * shows the panel if it is hidden, OnShow takes the first queued request, and CloseDialogue, also
 * reached through the back button, steps through its lines. After the last line the callback fires
 * and the next request is shown in place, or the panel hides and reopens when the next one needs
 * the other modal mode. Requests whose line terms match the one on screen or one already queued
 * are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using TorvaRa.Quests;
using TMPro;
using UnityEngine;

public class DialoguePanel : Panel
{
    /// <summary>
    /// Member names form expression resource paths through ToString, so renaming one changes the
    /// asset that is looked up.
    /// </summary>
    public enum DialogueCharacters
    {
        Jude, // 0
        Custard,
        Boots,
        Taco,
        AbeeraAlKhalifa,
        BobbyBirman,
        CaptainJolley,
        CarlosCatfe, // 7
        CocoCheruit,
        FiskLofoten,
        JuliePicquer,
        KaldiSufi,
        MayorStubbs,
        MegBrennan,
        MillicentMontgomery,
        NitamaIno, // 15
        OctaviaRuskin,
        OllyOliver,
        RachelGoodall,
        RollyRagdoll,
        SusanneQuandt,
        TonariTakagi,
        YuvalCreme,
        Nosfurratu, // 23
        SantaPaws,
        Snowy
    }
    
    /// <summary>
    /// Unknown swaps in a translated unknown name and a fixed portrait, Neutral uses the
    /// character's base art, and the rest become an expression path suffix.
    /// </summary>
    public enum Expressions
    {
        Neutral = 0,
        Happy,
        Cute,
        Excited,
        Curious,
        Christmas,
        Unknown
    }
    public delegate void DialogueCompleteDelegate();
    
     /// <summary>
     /// One queued request. Only ShowDialogue sets character; kitty and quest requests leave it at
     /// its default and supply their portrait through spriteParameterWrapper instead.
     /// </summary>
     struct DialogueData
    {
        public DialogueComponent[] dialogue;
        public DialogueCompleteDelegate onComplete;
        public ManagedSprite.ParameterWrapper spriteParameterWrapper;
        public DialogueCharacters character;
        public Expressions expression;
        public bool showCharacter;
        public string characterText;
        public bool modal;
    }

    /// <summary>
    /// Created by whichever entry point first queues a request; index 0 is next, and an entry is
    /// removed once it becomes the current request.
    /// </summary>
    private List<DialogueData> dialogueQueue;
    
    [SerializeField] private ManagedImage characterImage;
    [SerializeField] private Sprite transparentSprite;
    [SerializeField] private TextMeshProUGUI characterName;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private bool verbose = false;
    /// <summary>
    /// Callback of the request on screen; it is cleared after it is invoked so it fires once.
    /// </summary>
    private DialogueCompleteDelegate dialogueComplete;
    /// <summary>
    /// Set in OnShow only when a request is taken and cleared in OnHide; it gates the duplicate
    /// check against the current request and keeps ShowWithDataModeIfHidden from reopening a
    /// visible panel.
    /// </summary>
    private bool showing = false;
    /// <summary>
    /// Index into dialogueComponents of the line on screen.
    /// </summary>
    private int currentTextShown = 0;
    private DialogueCharacters currentCharacter;
    private DialogueComponent[] dialogueComponents;
    private DialogueData currentDialogue;
    /// <summary>
    /// Set when the next request needs the other modal mode; OnHide consumes it and reopens the
    /// panel in that mode.
    /// </summary>
    private bool reshowOnHide = false;

    public void ShowDialogueWithKitty(CustomKittyAttributes customKittyAttributes, DialogueComponent[] dialogue,
        DialogueCompleteDelegate dialogueComplete = null, bool overrideModal = false)
    {
        // Null or empty dialogue queues nothing and invokes the callback at once, before this
        // method returns.
        if (dialogue == null || dialogue.Length == 0)
        {
            if (verbose) MKLog.Log("null or empty dialogue, callign complete now", "green");
            dialogueComplete?.Invoke();
            dialogueComplete = null;
            return;
        }
        
        // The callback of a dropped duplicate is never invoked; only the first request's callback
        // runs.
        if (DialogueAlreadyLoaded(dialogue) || DialogueAlreadyQueued(dialogue))
        {
            if (verbose) MKLog.Log("Same as existing or queued, ignoring duplicate request:", "green");
            return;
        }

        if (dialogueQueue == null) dialogueQueue = new List<DialogueData>();

        // Name and portrait come from the kitty's attributes, with the transparent sprite as
        // fallback; character stays at its default.
        dialogueQueue.Add(new DialogueData()
        {
            dialogue = dialogue,
            onComplete = dialogueComplete,
            characterText = customKittyAttributes.GeneratedOrUserDefinedName,
            expression = Expressions.Neutral,
            showCharacter = true,
            modal = overrideModal,
            spriteParameterWrapper= ManagedSprite.GetParameterWrapper(customKittyAttributes, false, FallbackCharacter)
        });

        // If the panel is already open, the request waits until CloseDialogue reaches it.
        ShowWithDataModeIfHidden();
    }

    public void ShowDialogue(DialogueCharacters character, DialogueComponent dialogue,
        DialogueCompleteDelegate dialogueComplete = null, bool overrideModal = false)
    {
        // Wraps the single line in a one-element array, so duplicate checks compare it like any
        // other request.
        ShowDialogue(character, new [] {dialogue}, dialogueComplete, overrideModal);
    }

    public void ShowDialogue(DialogueCharacters character, DialogueComponent[] dialogue,
        DialogueCompleteDelegate dialogueComplete = null, bool overrideToModal = false)
    {
        if (dialogue == null || dialogue.Length == 0)
        {
            if (verbose) MKLog.Log("null or empty dialogue, callign complete now", "green");
            dialogueComplete?.Invoke();
            dialogueComplete = null;
            return;
        }
        
        if (DialogueAlreadyLoaded(dialogue) || DialogueAlreadyQueued(dialogue))
        {
            if (verbose) MKLog.Log("Same as existing or queued, ignoring duplicate request:", "green");
            return;
        }
        
        if (dialogueQueue == null) dialogueQueue = new List<DialogueData>();

        dialogueQueue.Add(new DialogueData()
        {
            dialogue = dialogue,
            onComplete = dialogueComplete,
            character = character,
            characterText = GetCharacterName(character),
            expression = Expressions.Neutral,
            showCharacter = true,
            modal = overrideToModal
        });
        
        if (verbose) MKLog.Log("Added request to queue: " + dialogue[0].Text(), "green");
        ShowWithDataModeIfHidden();
    }

    /// <summary>
    /// Linear scan over every queued request.
    /// </summary>
    private bool DialogueAlreadyQueued(DialogueComponent[] dialogue)
    {
        if (dialogueQueue == null || dialogueQueue.Count < 1) return false;

        foreach (DialogueData data in dialogueQueue)
        {
            if (CompareDialogueArrays(data.dialogue, dialogue)) return true;
        }

        return false;
    }

    private bool DialogueAlreadyLoaded(DialogueComponent[] dialogue)
    {
        // Only the request on screen counts, and only while the panel is open; after the panel
        // hides, the same lines can be queued again.
        return showing && CompareDialogueArrays(dialogueComponents, dialogue);
    }
    
    /// <summary>
    /// Arrays match when they have the same length and the same term at each index; the displayed
    /// text is ignored. A null or empty first array never matches, and callers have already
    /// rejected a null or empty second one.
    /// </summary>
    bool CompareDialogueArrays(DialogueComponent[] dialogueA, DialogueComponent[] dialogueB)
    {
        if (dialogueA == null || dialogueA.Length < 1) return false;
        if (dialogueA.Length != dialogueB.Length) return false;
        
        for (int i = 0; i < dialogueA.Length; i++)
        {
            if (dialogueA[i].term != dialogueB[i].term) return false;
        }
        
        return true;
    }

    public void ShowDialogueWithCharacterQuest(DialogueCompleteDelegate dialogueComplete = null)
    {
        // Queues the dialogue of the quest fetched with key 1, if there is one; with no quest
        // nothing is queued and the callback never runs. Unlike the other entry points, this one
        // does not check for duplicates.
        IQuest quest = KittyQuestManager.Instance.Quests.GetQuest(1);

        if (quest != null)
        {
            KittyQuest kittyQuest = quest as KittyQuest;

            string name = kittyQuest.QuestGiver.identifier;
            // Transparent placeholder portrait, kept for giver types other than Character and Cat,
            // whose name then stays the raw identifier.
            ManagedSprite.ParameterWrapper spriteParameterWrapper = new ManagedSprite.ParameterWrapper(FallbackCharacter, ManagedSprite.LoadOrigins.Preloaded, null);
            switch (kittyQuest.QuestGiver.type)
            {
                case KittyQuest.QuestGiverItem.QuestGiverType.Character:
                    CharacterItem character = CharacterManager.GetCharacter(name);
                    // A missing character is logged but does not stop the request:
                    // GetCharacterName returns an empty name for null.
                    if (character == null) Debug.LogError($"Unable to locate character: {name}");
                    name = GetCharacterName(character);
                    spriteParameterWrapper = ManagedSprite.GetParameterWrapper(character, false, FallbackCharacter);
                    break;
                case KittyQuest.QuestGiverItem.QuestGiverType.Cat:
                    CustomKittyAttributes customKittyAttributes = PlayerKitties.GetCustomKittyAttributes(name);
                    if (customKittyAttributes == null) Debug.LogError($"Unable to locate custom kitty attributes character: {name}");
                    name = GetCharacterName(customKittyAttributes);
                    spriteParameterWrapper = ManagedSprite.GetParameterWrapper(customKittyAttributes, false, FallbackCharacter);
                    break;
                default:
                    break;
            }

            if (dialogueQueue == null) dialogueQueue = new List<DialogueData>();

            dialogueQueue.Add(new DialogueData()
            {
                dialogue = new [] { kittyQuest.GetDialogueFromRequirementString },
                onComplete = dialogueComplete,
                characterText = name,
                spriteParameterWrapper = spriteParameterWrapper,
                showCharacter = true,
                modal = false
            });

            ShowWithDataModeIfHidden();
        }
        
    }


    private void ShowWithDataModeIfHidden()
    {
        if (!showing && dialogueQueue != null && dialogueQueue.Count > 0)
        {
            // The mode is taken from the head request before Show, so the panel opens modal or
            // normal to match it.
            panelShowType = dialogueQueue[0].modal ? PanelShowType.Modal : PanelShowType.Normal;
            Show();
        }
        else if (verbose)
        {
            MKLog.Log($"ShowWithDataModeIfHidden not showing! is already showing? {showing}, has queued items? {dialogueQueue != null && dialogueQueue.Count > 0}", "green");
        }
    }

    private void ShowDialogueInternal(DialogueData data)
    {
        // Starts the request at its first line; the state cached here is what CloseDialogue steps
        // through.
        currentTextShown = 0;
        currentDialogue = data;
        dialogueComponents = data.dialogue;
        dialogueComplete = data.onComplete;
        currentCharacter = data.character;

        characterName.text = data.characterText;
        dialogueText.text = data.dialogue[currentTextShown].Text();

        if (verbose) MKLog.Log("Showing dialogue: " + dialogueText.text, "green");
        
        if (data.showCharacter)
        {
            // True means the wrapper holds no real sprite, so the enum character's art is loaded
            // for the first line's expression; LoadCharacterImage also replaces the shown name
            // with that character's name.
            if (TryLoadDialogueCharacter(data.spriteParameterWrapper))
            {
                LoadCharacterImage(currentCharacter, dialogueComponents[currentTextShown].expression);
            }
            else
            {
                SetCharacterSprite(data.spriteParameterWrapper);
            }
        }
        else
        {
            characterImage.SetSpriteAsTransparent();
        }
        
    }

    private void LoadCharacterImage(DialogueCharacters character, Expressions expression = Expressions.Neutral)
    {
        // Unknown ignores the character and shows the translated unknown name with the fixed
        // SantaPaws portrait.
        if (expression == Expressions.Unknown)
        {
            characterName.text = Translation.Get("Cats/UnknownName");
            SetCharacterSprite(ManagedSprite.GetParameterWrapper("DialogueCharacters/SantaPaws", FallbackCharacter));
            return;
        }

        characterName.text = GetCharacterName(character);

        string resourcePath = string.Empty;
        // GetCharacterExpressionPath never returns an empty string, so the fallback below runs
        // only for Neutral.
        if (expression != Expressions.Neutral) resourcePath = GetCharacterExpressionPath(character, expression);
        
        
        // fallback to direct mapping if custom expression missing or neutral selected
        if (string.IsNullOrEmpty(resourcePath))
        {
            CharacterItem characterItem = CharacterManager.Instance.GetCharacterItemForDialogueCharacter(character);
            // If no item maps to the character, the path stays empty and only the transparent
            // fallback is available.
            if (characterItem != null) resourcePath = "DialogueCharacters/" + characterItem.name;
        }
            
        SetCharacterSprite(ManagedSprite.GetParameterWrapper(resourcePath, SpriteManager.TransparentSprite));
    }

    private string GetCharacterExpressionPath(DialogueCharacters character, Expressions expression)
    {
        // CocoCheruit with Happy gives DialogueCharacters/Expressions/CocoCheruit_Happy.
        return $"DialogueCharacters/Expressions/{character}_{expression.ToString()}";      
    }

    protected override void OnShow()
    {
        base.OnShow();

        // A Show with nothing queued closes again immediately.
        if (dialogueQueue == null || dialogueQueue.Count == 0)
        {
            Hide();
            return;
        }

        showing = true;
        MKAudioManager.Play("Conversation pop up","Sounds");
        
        if (dialogueQueue.Count > 0)
        {
            DialogueData data = dialogueQueue[0];
            ShowDialogueInternal(data);
            dialogueQueue.RemoveAt(0);
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        showing = false;
        characterImage.SetSpriteAsTransparent();
        
        // A pending mode change reopens the panel here with the next queued request, its mode set
        // from that request.
        if (reshowOnHide)
        {
            reshowOnHide = false;
            ShowWithDataModeIfHidden();
        }
    }

    public void CloseDialogue()
    {
        // Lines remain in the current request: advance one and refresh the text, keeping the name
        // unless the enum portrait path is taken.
        if (dialogueComponents != null && currentTextShown < dialogueComponents.Length - 1)
        {
            currentTextShown++;
            
            dialogueText.text = dialogueComponents[currentTextShown].Text();
            // As on the first line, the enum character's art and name only stand in for an entry
            // without a portrait of its own.
            if (currentDialogue.showCharacter && TryLoadDialogueCharacter(currentDialogue.spriteParameterWrapper))
            {
                LoadCharacterImage(currentCharacter, dialogueComponents[currentTextShown].expression);
            }
            return;
        }

        if (verbose) MKLog.Log("Completing dialogue: " + dialogueComponents[0].Text(), "green");
        
        // The callback runs before the next request is chosen, so any dialogue it queues is
        // already counted below.
        dialogueComplete?.Invoke();
        dialogueComplete = null;
        
        if (dialogueQueue.Count > 0)
        {
            DialogueData data = dialogueQueue[0];
            
            // Example: the panel is open as Normal and the next request is modal. reshowOnHide is
            // set and Hide runs, then OnHide calls ShowWithDataModeIfHidden, which opens the panel
            // as Modal with that request.
            if ((data.modal && panelShowType != PanelShowType.Modal)
                || (!data.modal && panelShowType != PanelShowType.Normal))
            {
                reshowOnHide = true;
                Hide();
            }
            else
            {
                DialogueData dataB = dialogueQueue[0];
                ShowDialogueInternal(dataB);
                dialogueQueue.RemoveAt(0);
            }
            return;
        }

        // Nothing is queued, so the panel closes without reopening.
        reshowOnHide = false;
        Hide();
    }

    private void SetCharacterSprite(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        // Clears the image at once, then sets the new sprite at the end of the frame.
        characterImage.SetSpriteAsTransparent();
        // The coroutine runs on HouseController.Instance, so its lifetime follows that object
        // rather than this panel.
        HouseController.Instance.StartCoroutine(LoadCharacterSpriteIE(spriteParameterWrapper));
    }

    IEnumerator LoadCharacterSpriteIE(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        yield return new WaitForEndOfFrame();
        
        characterImage.SetSprite(spriteParameterWrapper);
        characterImage.preserveAspect = true;
    }
    
    [ContextMenu("Multi-Test")]
    private void TestMulti()
    {
        ShowDialogue(DialogueCharacters.Jude, new DialogueComponent(){text= "Single Message Test", term = "Single Message Test"},
            () => { MKLog.Log("SingleTest complete"); }, false);

        ShowDialogue(DialogueCharacters.CocoCheruit, new[]
            {
                new DialogueComponent(){text= "Multi Message Test 1", term = "Multi Message Test 1"},
                new DialogueComponent(){text= "Multi Message Test 2", term = "Multi Message Test 2"},
                new DialogueComponent(){text= "Multi Message Test 3", term = "Multi Message Test 2"}
            },
            () => { MKLog.Log("Multi message complete"); }, true);
        
        ShowDialogueWithCharacterQuest(() => { MKLog.Log("Char Quest test complete."); });
        
        ShowDialogue(DialogueCharacters.Jude, new DialogueComponent(){text= "Final Message Test", term = "Final Message Test"},
            () => { MKLog.Log("final test complete"); }, false);
    }

    public override void OnBackPressed()
    {
        // Back steps to the next line or completes the dialogue, the same as CloseDialogue.
        CloseDialogue();
    }
    
    static string GetCharacterName(DialogueCharacters dialogueCharacter)
    {
        // Resolves the enum to its CharacterItem through CharacterManager.
        return GetCharacterName(CharacterManager.Instance.GetCharacterItemForDialogueCharacter(dialogueCharacter));
    }
    
    static string GetCharacterName(CharacterItem characterItem)
    {
        if (characterItem == null) return string.Empty;
        
        string characterName = characterItem.Name;
        // Keeps only the first word unless the name starts with Mayor: "Bobby Birman" becomes
        // "Bobby", while "Mayor Stubbs" stays whole.
        if (!characterName.StartsWith("Mayor")) characterName = characterName.Split(' ')[0];
        return characterName;
    }
    
    static string GetCharacterName(CustomKittyAttributes customKittyAttributes)
    {
        return customKittyAttributes == null ? string.Empty : customKittyAttributes.Name ?? string.Empty;
    }
    
    /// <summary>
    /// Placeholder handed to sprite wrappers; it is the transparent sprite, so it is null while no
    /// SpriteManager exists.
    /// </summary>
    static Sprite FallbackCharacter => SpriteManager.TransparentSprite;

    
    static bool TryLoadDialogueCharacter(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        // Judges the wrapper by its sprite alone.
        return TryLoadDialogueCharacter(spriteParameterWrapper.sprite);
    }
    
    static bool TryLoadDialogueCharacter(Sprite sprite)
    {
        // true if anything is null, transparent or placeholder.
        return sprite == null || sprite == SpriteManager.TransparentSprite || sprite == FallbackCharacter;
    }
    
}
