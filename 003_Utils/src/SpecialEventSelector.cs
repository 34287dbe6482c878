/*
 * Lets an inspector-configured selector point either at one specific special event or at a whole
 * event category, and matches lists of selector-holding objects against a live event. FindMatch
 * scans a list twice: first for selectors naming that exact event, then for category selectors. It
 * returns the first hit, so a specific event outranks a general category. ThemeUIGroup uses this
 * to hide every UI group in a list and then re-enable only the group that matches the given event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SpecialEventSelector
{
    [SerializeField]
    private SpecialEventManager.EventCategory eventCategory;
    [SerializeField]
    private SpecialEvent oneTimeSpecialEvent;

    public SpecialEventManager.EventCategory EventCategory { get { return eventCategory; } }
    public SpecialEvent OneTimeSpecialEvent { get { return oneTimeSpecialEvent; } }

    /// <summary>
    /// Category selection counts as active whenever the category is anything other than None, so a
    /// selector can report both this and IsSingleEvent as true at once.
    /// </summary>
    public bool IsEventCategory { get { return eventCategory != SpecialEventManager.EventCategory.None; } }
    public bool IsSingleEvent { get { return oneTimeSpecialEvent != null; } }

    /// <summary>
    /// When both are set, category wins and the manager's list for that category is returned.
    /// Otherwise it returns a one-item list holding the single event, or else a new empty list,
    /// never null.
    /// </summary>
    public List<SpecialEvent> GetEventsInCategory()
    {
        if( IsEventCategory )
        {
            return SpecialEventManager.Instance.GetEventsOfCategory( eventCategory );
        }

        if( IsSingleEvent )
        {
            var singleEventList = new List<SpecialEvent>();
            singleEventList.Add( oneTimeSpecialEvent );
            return singleEventList;
        }

        return new List<SpecialEvent>();
    }

    public static bool CheckForMatch( List<SpecialEventSelectableInterface> selectors, SpecialEvent specialEvent )
    {
        return FindMatch( selectors, specialEvent ) != null;
    }

    public static T FindMatch<T>( List<T> selectors, SpecialEvent specialEvent ) where T : SpecialEventSelectableInterface 
    {
        // A null event or an empty list yields default(T), which is null for reference types, so
        // callers compare the result against null.
        if( specialEvent == null || selectors.Count < 1 )
            return default(T);

        //first run thru the single event matchers. specific single events override a general category
        var singleEventMatchers =   from selector in selectors
                                    where selector.SpecialEventSelector.IsSingleEvent
                                    select selector;

        // Within each pass the first selector in list order wins. Example: A selects the category
        // of event X and B selects X itself; B is returned even though A comes first, because the
        // single-event pass runs before the category pass.
        foreach( var item in singleEventMatchers )
        {
            if( item == null )
                continue;

            if( item.SpecialEventSelector.OneTimeSpecialEvent == specialEvent )
            {
                return item;
            }
        }

        var eventCategoryMatchers = from selector in selectors
                                    where selector.SpecialEventSelector.IsEventCategory
                                    select selector;

        foreach( var item in eventCategoryMatchers )
        {
            if( item == null )
                continue;

            // This compares against the event's own category, so any event belonging to that
            // category matches.
            if( item.SpecialEventSelector.EventCategory == specialEvent.EventCategory )
            {
                return item;
            }
        }

        return default(T);
    }

}

[Serializable]
public class ThemeUIGroup : SpecialEventSelectableInterface
{
    [SerializeField]
    private SpecialEventSelector specialEventSelector;
    [SerializeField]
    private List<GameObject> eventUI;

    /// <summary>
    /// The single event's name takes precedence over the category name, and a selector with neither
    /// gives a fixed placeholder text.
    /// </summary>
    public string Identifier
    {
        get
        {
            if( specialEventSelector.IsSingleEvent ) 
            {
                return specialEventSelector.OneTimeSpecialEvent.name;
            }
            if( specialEventSelector.IsEventCategory ) 
            {
                return specialEventSelector.EventCategory.ToString();
            }
            return "Invalid Special Event Selector";
        }
    }
    public SpecialEventSelector SpecialEventSelector { get { return specialEventSelector; } }

    public void Show(bool show)
    {
        for (int i = 0; i < eventUI.Count; i++ ) 
        {
            GameObject go = eventUI[i];
            // Null entries in the list are skipped rather than toggled.
            if (go != null) { go.SetActive(show); }

        }
    }

    public static void UpdateThemeUI( List<ThemeUIGroup> themeUIGroups, SpecialEvent specialEvent )
    {
        if( themeUIGroups == null || themeUIGroups.Count < 1 )
            return;

        // Hiding every group first means at most one group is visible after the call; with a null
        // event, all of them stay hidden.
        foreach( ThemeUIGroup uiGroup in themeUIGroups )
        {
            uiGroup.Show( false );
        }

        if( specialEvent == null )
            return;

        ThemeUIGroup uiGroupToShow = global::SpecialEventSelector.FindMatch( themeUIGroups, specialEvent );
        if( uiGroupToShow != null )
        {
            uiGroupToShow.Show( true );
        }

    }
}
