/*
 * A treat that creates its entry and exit markers only when first asked. Either getter
 * instantiates transitionPointSource as a child and finds its "Treat_Entry" and "Treat_Exit"
 * children.
 */
using UnityEngine;

public class KittyTreat : MonoBehaviour
{
    [SerializeField] private GameObject transitionPointSource;

    private Transform entryPoint;
    private Transform exitPoint;

    public Transform EntryPoint
    {
        get
        {
            // Returns null when no transitionPointSource is assigned.
            if (entryPoint == null)
            {
                InstantiateTransitionPoints();
            }

            return entryPoint;
        }
    }

    public Transform ExitPoint
    {
        get
        {
            if (exitPoint == null)
            {
                InstantiateTransitionPoints();
            }

            return exitPoint;
        }
    }

    public string TreatID { get; set; }

    private void InstantiateTransitionPoints()
    {
        if (transitionPointSource != null)
        {
            // The copy takes the treat's position and rotation and is parented to it, so the
            // markers move with the treat.
            GameObject go = Instantiate(transitionPointSource, transform.position, transform.rotation, transform);
            entryPoint = go.transform.Find("Treat_Entry");
            exitPoint = go.transform.Find("Treat_Exit");
        }
    }
}
