/*
 * Fur asset that loads textures from Resources by path, combining its own componentId with the
 * body or head component's id. Ambient-occlusion textures depend only on the body or head, not on
 * the fur.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Kitty Fur Item.asset", menuName = "KittyKeeper/KittyComponents/KittyFurItem")]
public class KittyComponentFur : KittyComponent
{
    public Texture GetBodyTexture(KittyComponentBody body)
    {
        // For example, fur id F with body id B loads KittyComponentTextures/F/BodyTextures/B; a
        // missing asset gives null.
        return Resources.Load<Texture>("KittyComponentTextures/" + this.componentId + "/BodyTextures/" + body.ComponentId);
    }

    public Texture GetHeadTexture(KittyComponentHead head)
    {
        return Resources.Load<Texture>("KittyComponentTextures/" + this.componentId + "/HeadTextures/" + head.ComponentId);
    }

    public Texture GetBodyAOTexture(KittyComponentBody body)
    {
        return Resources.Load<Texture>("KittyComponentTextures/AO/BodyTextures/" + body.ComponentId);
    }

    public Texture GetHeadAOTexture(KittyComponentHead head)
    {
        return Resources.Load<Texture>("KittyComponentTextures/AO/HeadTextures/" + head.ComponentId);
    }
}
