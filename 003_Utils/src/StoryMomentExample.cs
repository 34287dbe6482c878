/*
 * A non-UI story moment that maps positions through two hidden selector arrays into the inherited
 * terms and dialogueTerms. Term and Text return the same value, as do DialogueTerm and
 * DialogueText. For example, with exampleTermSelector {3, 0}, Term(1) returns terms[0]. An index
 * outside either array, or a selector value outside its table, throws.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Story Moment Example.asset", menuName = "KittyKeeper/StoryMoments/MomentNewExample")]
public class StoryMomentExample : StoryMoment
{
    [HideInInspector, SerializeField]
    protected int[] exampleTermSelector;

    [HideInInspector, SerializeField]
    protected int[] exampleDialogueTermSelector;
    
    public override bool IsUIMoment()
    {
        return false;
    }

    public string Term(int index)
    {
        return terms[exampleTermSelector[index]];
    }

    public string Text(int index)
    {
        return terms[exampleTermSelector[index]];
    }

    public string DialogueTerm(int index)
    {
        return dialogueTerms[exampleDialogueTermSelector[index]].Text();
    }

    public string DialogueText(int index)
    {
        return dialogueTerms[exampleDialogueTermSelector[index]].Text();
    }
    
    public DialoguePanel.Expressions DialogueExpression(int index)
    {
        return dialogueTerms[exampleDialogueTermSelector[index]].expression;
    }
    
}
