/*
 * Holds username and position text fields; ConfigureCell leaves both unchanged.
 */
using TMPro;
using UnityEngine;

public class LeaderboardCell : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI username;
    [SerializeField]
    private TextMeshProUGUI position;

    public void ConfigureCell()
    {
    }
}
