/*
 * Holds the rank and name Text fields of one leaderboard row, which LeaderboardUI fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCell : MonoBehaviour
{
    public Text rankNo;
    public Text name;

}
