/*
 * Generic base for MonoBehaviours that show data items as instantiated prefab cells under one
 * parent. Subclasses fill the list either synchronously from a List<U>, with one cell per item, or
 * by handing over a coroutine. They clear it by destroying every child of the parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScrollableList<T, U> : MonoBehaviour where T : Object
{
    [SerializeField]
    private T cellPrefab;
    [SerializeField]
    private Transform contentParent;

    protected List<T> cells;
    protected ConfigurationDelegate configurationDelegate;

    protected delegate void ConfigurationDelegate(U item);

    public List<T> Cells
    {
        get { return cells; }
    }

    protected void ClearItems()
    {
        // Destroys every child of contentParent, including ones not tracked in cells. Unity
        // performs Destroy at the end of the frame, so the children still exist until then.
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }
        if (cells != null)
        {
            cells.Clear();
        }
    }

    protected void FillItems(
        List<U> items,
        ConfigurationDelegate configurationDelegate = null)
    {
        if (cells == null)
        {
            cells = new List<T>();
        }

        this.configurationDelegate = configurationDelegate;

        foreach (U item in items)
        {
            // The delegate receives only the data item, not the new cell. The cell is added to
            // cells whether or not a delegate was given.
            T cell = Instantiate(cellPrefab, contentParent);
            if (cell != null && configurationDelegate != null)
            {
                configurationDelegate(item);
            }

            cells.Add(cell);
        }
    }

    protected void FillItems(
        IEnumerator enumerator)
    {
        if (cells == null)
        {
            cells = new List<T>();
        }

        // This overload only makes sure cells exists and starts the coroutine; creating and adding
        // cells is left to the enumerator.
        StartCoroutine(enumerator);
    }
}
