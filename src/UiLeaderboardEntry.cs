/*
 * Holds the name and score text fields that UiLeaderboard writes into for one row.
 */
using UnityEngine;
using TMPro;

public class UiLeaderboardEntry : MonoBehaviour
{
    public TextMeshProUGUI tmpName;
    public TextMeshProUGUI tmpScore;
}
