/*
 * Editor asset pairing a sticker type with an id. TypeName and Sprite are computed on each read,
 * and the sprite is fetched through SpriteManager from "Stickers/" plus the id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Sticker Item.asset", menuName = "KittyKeeper/StickerItems/Sticker")]
public class StickerItem : ScriptableObject
{
    [SerializeField]
    private StickerType type;

    [SerializeField]
    private string stickerId;
    public StickerType Type { get { return type; } }

    public string TypeName { get { return Translation.Get("Stickers/Type/{0}", type.ToString()); } }
    public string StickerId { get { return stickerId; } }
    public Sprite Sprite { get { return SpriteManager.GetResourceSprite("Stickers/" + stickerId); } }
}
