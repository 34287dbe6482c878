using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach this to an Image, changes the images sprite and optionally hiddes it depending on quest type
/// </summary>
[RequireComponent(typeof(Image))]
public class QuestTypeSprite : QuestTypeSensitive
{
    [SerializeField] private Sprite normalQuest;
    [SerializeField] private Sprite storyQuest;
    private Image image;
    
    [SerializeField] private bool hideIfNull = true;

    /// <summary>
    /// Sets this image to a normal or story image
    /// </summary>
    public override void SetType(Type type)
    {
        // The Image is fetched on the first call and reused after that.
        image = image ?? GetComponent<Image>();

        // Type values other than Normal and Story leave the current sprite unchanged.
        switch (type)
        {
            case Type.Normal:
                image.sprite = normalQuest;
                break;
            case Type.Story:
                image.sprite = storyQuest;
                break;
        }
        
        // With hideIfNull, a missing sprite hides this object. Otherwise the object stays visible
        // with no sprite.
        image.gameObject.SetActive(!(hideIfNull && image.sprite == null));
    }
}
