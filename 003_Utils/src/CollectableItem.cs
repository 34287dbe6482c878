/*
 * Base asset for a collectable identified by a string id. Its display name and text lines are
 * looked up in translations under a path built from that id, and its full and thumbnail sprites
 * load from resource folders each subclass supplies, with the id appended. Subclasses also define
 * where the unlocked state is kept.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class CollectableItem : ScriptableObject
{
    [SerializeField][FormerlySerializedAs("keepsakeId")] protected string id;     //Don't forget to use Translations!
    [SerializeField][FormerlySerializedAs("keepsakeName")] protected string displayName;
    [SerializeField] protected string[] text;    //Don't forget to use Translations!
    [SerializeField] protected CharacterItem character;
    
    public string ID { get { return id; } }

    protected virtual string TranslationTerm
    {
        get
        {
            // For an id of "shell" the term is "Collectables/shell", so DisplayName looks up
            // "Collectables/shell/DisplayName" and Text looks up "Collectables/shell/Text".
            return $"Collectables/{id}";
        }
    }
    
    public virtual string DisplayName { get{ return Translation.Get(TranslationTerm + "/DisplayName");}}
    public string[] Text { get{ return  Translation.GetTranslationList(string.Format(TranslationTerm+"/Text")); }}
    public CharacterItem Character { get { return character; } }
    public Sprite Sprite { get { return SpriteManager.GetResourceSprite(ResourceLocation + id); } }
    public Sprite SpriteThumbnail { get { return SpriteManager.GetResourceSprite(ResourceThumbsLocation + id); } }

    public abstract string ResourceLocation { get; }
    public abstract string ResourceThumbsLocation { get; }
    
    public abstract bool Unlocked { get; set; }
}
