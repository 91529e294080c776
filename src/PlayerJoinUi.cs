/*
 * A join form that collects a player name and a sprite choice, then hands both to a callback
 * supplied through Show. Awake keeps the first instance in the static field and destroys any later
 * copies. Start checks the inspector references, restores the last name from PlayerPrefs and
 * builds one choice button per sprite name; the buttons report clicks back through
 * OnSpriteSelected. On a valid submit, the choice is saved to PlayerPrefs, the form hides, and the
 * callback runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Serialization;

public class PlayerJoinUi : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TMP_InputField nameInputField;
    [SerializeField] private Button submitButton;
    [SerializeField] private Transform spriteGridContainer;
    [SerializeField] private GameObject spriteChoicePrefab;

    private List<ChibSpriteChoiceButton> instantiatedButtons = new List<ChibSpriteChoiceButton>();
    private List<string> availableSprites;
    private string selectedSprite;
    
    private Action<string, string> onSubmitCallback;


    public static PlayerJoinUi instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }



    void Start()
    {
        if (nameInputField == null || submitButton == null || spriteGridContainer == null || spriteChoicePrefab == null)
        {
            Debug.LogError("PlayerJoinUi: UI references not assigned.");
            // With any reference missing, the form disables itself before subscribing to the
            // button or building the grid.
            gameObject.SetActive(false);
            return;
        }

        submitButton.onClick.AddListener(OnSubmitClicked);

        string storedName = PlayerPrefs.GetString("PlayerName", "");
        nameInputField.text = storedName;

        PopulateSpriteGrid();
    }

    public void Show(Action<string, string> onComplete)
    {
        // The callback is kept until the next Show, and activating the object lets Start run if it
        // has not run yet.
        onSubmitCallback = onComplete;
        gameObject.SetActive(true);
    }

    private void PopulateSpriteGrid()
    {
        ISpriteSheetService spriteService = ServiceLocator.Get<ISpriteSheetService>();

        if (spriteService == null)
        {
            Debug.LogError("SpriteSheetService not found.");
            return;
        }

        string[] allNames = spriteService.GetAllSpriteNames();
        if (allNames == null || allNames.Length == 0)
        {
            Debug.LogError("No sprite names found in SpriteSheetService.");
            return;
        }
        
        availableSprites = new List<string>(allNames);
        
        foreach (var spriteName in availableSprites)
        {
            GameObject buttonGO = Instantiate(spriteChoicePrefab, spriteGridContainer);
            ChibSpriteChoiceButton chibSpriteChoiceButton = buttonGO.GetComponent<ChibSpriteChoiceButton>();
            if (chibSpriteChoiceButton == null)
            {
                Debug.LogError("Prefab missing ChibSpriteChoiceButton component: " + spriteChoicePrefab.name);
                continue;
            }

            chibSpriteChoiceButton.Initialize(spriteName, this);
            instantiatedButtons.Add(chibSpriteChoiceButton);

            // Default selection to first one
            if (selectedSprite == null)
            {
                selectedSprite = spriteName;
                chibSpriteChoiceButton.SetSelected(true);
            }
        }
    }

    public void OnSpriteSelected(string spriteName)
    {
        selectedSprite = spriteName;

        foreach (var chibSpriteChoiceButton in instantiatedButtons)
        {
            // Matching is by the button's GameObject name, so only buttons named spriteName are
            // highlighted and all others are cleared.
            chibSpriteChoiceButton.SetSelected(chibSpriteChoiceButton.name == spriteName);
        }
    }

    private void OnSubmitClicked()
    {
        // Trimming first means a name made only of spaces counts as empty and is refused, with the
        // form left open.
        string playerName = nameInputField.text.Trim();

        if (string.IsNullOrEmpty(playerName))
        {
            Debug.LogWarning("Player name is empty. Please enter a name.");
            return;
        }

        if (string.IsNullOrEmpty(selectedSprite))
        {
            Debug.LogWarning("No sprite selected.");
            return;
        }

        PlayerPrefs.SetString("PlayerName", playerName);
        PlayerPrefs.SetString("Sprite", selectedSprite);
        PlayerPrefs.Save();

        // The choice is saved and the form hidden before the callback runs. If Show was never
        // called, the callback is null and nothing is invoked.
        gameObject.SetActive(false);
        Debug.Log($"[PlayerJoinUi OnSubmitClicked] Pressed Join Button with: Player name: {playerName}, selected sprite: {selectedSprite}");
        onSubmitCallback?.Invoke(playerName, selectedSprite);
    }
}
