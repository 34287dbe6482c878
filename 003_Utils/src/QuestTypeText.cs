/*
 * Switches the font material of this object's TextMeshProUGUI between two serialized materials,
 * depending on whether SetType is given a normal or a story quest.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class QuestTypeText : QuestTypeSensitive
{
    [SerializeField]
    private Material normalQuest;
    [SerializeField]
    private Material storyQuest;

    private TextMeshProUGUI text;

    public override void SetType(
        QuestTypeSensitive.Type type)
    {
        // Looks the component up on first use and reuses it; RequireComponent ensures one exists.
        text = text ?? GetComponent<TextMeshProUGUI>();

        switch (type)
        {
            case Type.Normal:
                text.fontMaterial = normalQuest;
                break;
            case Type.Story:
                text.fontMaterial = storyQuest;
                break;
        }
    }
}
