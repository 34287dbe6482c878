/*
 * Runs an in-game debug panel whose buttons and toggles are registered at runtime by id. Each
 * entry is an instance cloned from a template into one of two scroll views. Callers reach the
 * panel through the lazily found Instance, register entries with SetFunction or SetToggle, and
 * remove them with RemoveButton or RemoveToggle. Registering an existing id reuses its widget and
 * replaces its label and callback. Show also registers a console button the first time a
 * ConsoleDebug is found.
 */
using UnityEngine;
using UnityEngine.UI;


public class DebugMenu : MonoBehaviour
{
    [SerializeField] private KittyTextButton buttonTemplate;
    [SerializeField] private KittyToggleButton toggleTemplate;
    [SerializeField] private ScrollRect buttonsScroll;
    [SerializeField] private ScrollRect togglesScroll;
    /// <summary>
    /// Map ids to their created widgets; both are created on first registration, so they stay null
    /// until then and the remove methods check for that.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, KittyTextButton> buttons;
    private System.Collections.Generic.Dictionary<string, KittyToggleButton> toggles;
    private ConsoleDebug console;


    private static DebugMenu instance;
    public static DebugMenu Instance
    {
        get
        {
            // Searches active canvases including their inactive children, so the menu can be found
            // while hidden; the first match is cached and switched to the buttons view.
            if( instance == null)
            {
                var canvases = FindObjectsOfType<Canvas>();
                foreach (var canvas in canvases)
                {
                    instance = canvas.GetComponentInChildren<DebugMenu>(true);
                    if(instance != null)
                    {
                        instance.ShowFunctions();
                        break;
                    }
                }
            }
            return instance;
        }
    }

    public void Show()
    {
        // Searched on every Show until a ConsoleDebug is found; once it is cached, the console
        // button is registered only that one time.
        if (console == null)
        {
            var canvases = FindObjectsOfType<Canvas>();
            foreach (var canvas in canvases)
            {
                console = canvas.GetComponentInChildren<ConsoleDebug>(true);
                if (console != null)
                {
                    break;
                }
            }

            if (console != null)
            {
                SetFunction("Console_Toggle", "View Console", () => { console.Show(); });
            }
        }

        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public delegate void DebugFunction();
    public delegate void DebugToggleFunction(bool value);

    /// <summary>
    /// The two views are exclusive: one scroll is shown and the other hidden.
    /// </summary>
    public void ShowFunctions()
    {
        buttonsScroll.gameObject.SetActive(true);
        togglesScroll.gameObject.SetActive(false);
    }

    public void ShowToggles() 
    {
        buttonsScroll.gameObject.SetActive(false);
        togglesScroll.gameObject.SetActive(true);
    }

    public void SetFunction(string id, string label, DebugFunction method)
    {
        if (method == null)
        {
            Debug.LogError("Method must be supplied to SetFunction call.");
            return;
        }

        if (buttons == null)
        {
            buttons = new System.Collections.Generic.Dictionary<string, KittyTextButton>();
        }

        KittyTextButton button = buttons.ContainsKey(id) ? buttons[id] : null;
        if (button == null)
        {
            button = Instantiate(buttonTemplate, buttonsScroll.content);
        }
        button.SetText(label);
        // Clearing listeners before adding makes re-registration replace the old callback rather
        // than stack a second one.
        button.OnClickHandler.RemoveAllListeners();
        button.OnClickHandler.AddListener(method.Invoke);

        if (!buttons.ContainsKey(id))
        {
            buttons.Add(id, button);
        }
    }

    public void RemoveButton(string id)
    {
        if (buttons != null && buttons.ContainsKey(id) && buttons[id] != null)
        {
            Destroy(buttons[id].gameObject);
            buttons.Remove(id);
        }
    }

    public void SetToggle(string id, string label, bool initialValue, DebugToggleFunction method)
    {
        if (method == null)
        {
            Debug.LogError("Method must be supplied to SetToggle call.");
            return;
        }

        if (toggles == null)
        {
            toggles = new System.Collections.Generic.Dictionary<string, KittyToggleButton>();
        }

        KittyToggleButton toggle = toggles.ContainsKey(id) ? toggles[id] : null;
        if (toggle == null)
        {
            toggle = Instantiate(toggleTemplate, togglesScroll.content);
        }
        toggle.ButtonText = label;
        toggle.IsChecked = initialValue;
        toggle.OnClickHandler.RemoveAllListeners();
        // Reads IsChecked when the click arrives, after the toggle has flipped it, so the callback
        // gets the new state: a toggle set up with false passes true on its first click.
        toggle.OnClickHandler.AddListener(() => { method(toggle.IsChecked); });

        if (!toggles.ContainsKey(id))
        {
            toggles.Add(id, toggle);
        }
    }

    public void RemoveToggle(string id)
    {
        if (toggles != null && toggles.ContainsKey(id) && toggles[id] != null)
        {
            Destroy(toggles[id].gameObject);
            toggles.Remove(id);
        }
    }
}
