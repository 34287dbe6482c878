/*
 * Panel holding a treats grid and a story chain reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryRewardsPanel : Panel
{
    [SerializeField]
    private GridLayout treatsGrid;

    private StoryChain story;

    public void Collect()
    {

    }
}
