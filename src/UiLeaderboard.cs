/*
 * Keeps a UI list of fighters and their scores, one row per fighter, ordered highest first. Rows
 * are built from every BaseEntity in the scene at Start and after each scene load, and are added
 * or updated when the score tracker reports a change or a fighter joins. entryMap links each
 * fighter to its row. Every update of an existing row prunes rows whose fighter or row object is
 * gone, then reorders the rest by sibling index.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UiLeaderboard : MonoBehaviour
{
    [SerializeField] Transform leaderboardParent;
    [SerializeField] GameObject leaderboardEntryPrefab;

    Dictionary<BaseEntity, UiLeaderboardEntry> entryMap = new Dictionary<BaseEntity, UiLeaderboardEntry>();
    IScoreTracker scoreTracker;

    void Start()
    {
        scoreTracker = ServiceLocator.Get<IScoreTracker>();

        PopulateLeaderboard();
        scoreTracker.OnScoreUpdated += UpdateEntry;
        BaseEntity.OnJoin += AddFighterToLeaderboard;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        if (scoreTracker != null)
            scoreTracker.OnScoreUpdated -= UpdateEntry;

        BaseEntity.OnJoin -= AddFighterToLeaderboard;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Rows from the previous scene are dropped from both the map and the child objects before
    /// rebuilding for the new scene's fighters.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // clear entryMap first.
        entryMap.Clear();
        
        // clear children transforms of leaderboardParent
        foreach (Transform  child in leaderboardParent)
        {
            Object.Destroy(child.gameObject);            
        }

        Debug.Log("Scene loaded, clearing leaderboard entries.  ScoreTracker: " + scoreTracker);

        if (scoreTracker != null)
            PopulateLeaderboard();
    }

    void PopulateLeaderboard()
    {
        // Sorting before creation adds the rows as children in descending score order without a
        // separate sort.
        var fighters = FindObjectsByType<BaseEntity>(FindObjectsSortMode.None)
            .OrderByDescending(f => scoreTracker.GetScore(f)).ToArray();

        foreach (var fighter in fighters)
            CreateEntry(fighter, scoreTracker.GetScore(fighter));
    }

    void AddFighterToLeaderboard(BaseEntity fighter)
    {
        // Joining fighters are shown with score 0. A fighter that already has a row has its shown
        // score set to 0, and the list is re-sorted.
        UpdateEntry(fighter, 0);
    }

    void CreateEntry(BaseEntity fighter, int score)
    {
        if (fighter == null)
        {
            return;
        }
        
        if (fighter.GetComponent<BaseMovement>() == null)
        {
            return;
        }

        var go = Instantiate(leaderboardEntryPrefab, leaderboardParent);
        var entry = go.GetComponent<UiLeaderboardEntry>();
        entry.tmpName.text = GetDisplayName(fighter);
        entry.tmpScore.text = score.ToString();
        entryMap[fighter] = entry;

        // A networked fighter's name can arrive after its row is made, so the row follows it.
        var netObj = fighter.GetComponent<EntityNetworked>();
        if (netObj != null)
            netObj.Data.OnValueChanged += (oldData, newData) => { if (entry != null) entry.tmpName.text = GetDisplayName(fighter); };
    }

    void UpdateEntry(BaseEntity fighter, int newScore)
    {
        if (fighter == null)
        {
            return;
        }
            
        if (!entryMap.TryGetValue(fighter, out UiLeaderboardEntry entry) || entry == null)
        {
            // A new row is added as the last child and stays there until the next update of an
            // existing row sorts the list.
            CreateEntry(fighter, newScore);
            return;
        }

        if (entry.gameObject == null)
        {
            entryMap.Remove(fighter);
            CreateEntry(fighter, newScore);
            return;
        }

        entry.tmpName.text = GetDisplayName(fighter);
        entry.tmpScore.text = newScore.ToString();
        SortEntries();
    }

    void SortEntries()
    {
        // Unity's overloaded null check treats destroyed components as null, so this finds rows
        // whose fighter or GameObject is gone.
        var cleaned = entryMap
            .Where(kvp => kvp.Key == null || kvp.Value == null || kvp.Value.gameObject == null)
            .Select(kvp => kvp.Key)
            .ToList();

        // remove any killed / dead objects
        foreach (var key in cleaned)
        {
            // Stale keys were collected into a list first because a Dictionary cannot be changed
            // while it is enumerated. Here a still-live row object is destroyed before its key is
            // dropped.
            if (entryMap[key] != null)
                Destroy(entryMap[key].gameObject);
            entryMap.Remove(key);
        }
        
        // now sort by score descending
        var sorted = entryMap.OrderByDescending(kvp => scoreTracker.GetScore(kvp.Key)).Select(kvp => kvp.Value.gameObject)
            .ToList();

        // Sibling index follows list position: scores of 9 and 5 put the 9 row at index 0 and the
        // 5 row at index 1.
        for (int i = 0; i < sorted.Count; i++)
            sorted[i].transform.SetSiblingIndex(i);
    }

    private string GetDisplayName(BaseEntity fighter)
    {
        var netObj = fighter.GetComponent<EntityNetworked>();
        if (netObj != null)
        {
            // Networked fighters show the synced PlayerName; all others fall back to their
            // GameObject name.
            return netObj.Data.Value.PlayerName.ToString();
        }

        return fighter.name;
    }
}
