using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Test panel built at runtime. Each button forces a pose at priority 100, and the timed ones fall
/// back to Stand.
/// </summary>
public class TestAppearance : MonoBehaviour
{
    [SerializeField] private ChibAnimated chibAnimated;
    [SerializeField] private Canvas canvas;
    
    private void Awake()
    {
        // Ensure service locator is initialized
        ServiceLocator.Initialize();
        
        // Register sprite services
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        // Registered in Awake, before the first SetStand below and any later sprite change.
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
        
        // Warn if ChibAnimated is not assigned
        if (chibAnimated == null)
        {
            // Logging does not stop Awake: a missing chibAnimated throws at the first SetStand,
            // and a missing canvas throws at SetParent below.
            Debug.LogError("No ChibAnimated found in scene!");
        }
        
        // Warn if canvas is not assigned
        if (canvas == null)
        {
            Debug.LogError("Please assign a Canvas in the inspector!");
        }
        
        // Check if there's an EventSystem in the scene - required for UI interaction
        if (FindFirstObjectByType<EventSystem>() == null)
        {
            // Create an EventSystem if one doesn't exist
            GameObject eventSystemObj = new GameObject("EventSystem");
            eventSystemObj.AddComponent<EventSystem>();
            eventSystemObj.AddComponent<StandaloneInputModule>();
        }
        
        // Create a simple panel - no Canvas component here
        GameObject panelObj = new GameObject("TestPanel");
        panelObj.transform.SetParent(canvas.transform, false);
        
        RectTransform panelRect = panelObj.AddComponent<RectTransform>();
        // The panel covers the left 30% of the canvas at full height, inset 10 units on every
        // side.
        panelRect.anchorMin = new Vector2(0, 0);
        panelRect.anchorMax = new Vector2(0.3f, 1);
        panelRect.offsetMin = new Vector2(10, 10);
        panelRect.offsetMax = new Vector2(-10, -10);
        
        Image panelImage = panelObj.AddComponent<Image>();
        panelImage.color = new Color(0, 0, 0, 0.7f);
        
        // Create buttons with simple UnityEvent - no fancy delegate lambda syntax
        CreateSimpleButton(panelObj.transform, "Stand", 0.1f, delegate() { SetStand(); });
        CreateSimpleButton(panelObj.transform, "Walk", 0.2f, delegate() { SetWalk(); });
        CreateSimpleButton(panelObj.transform, "Cheer", 0.3f, delegate() { SetCheer(); });
        CreateSimpleButton(panelObj.transform, "Dance", 0.4f, delegate() { SetDance(); });
        CreateSimpleButton(panelObj.transform, "Block", 0.5f, delegate() { SetBlock(); });
        CreateSimpleButton(panelObj.transform, "Punch", 0.6f, delegate() { SetPunch(); });
        CreateSimpleButton(panelObj.transform, "Random Sprite", 0.8f, delegate() { SetRandomSprite(); });
        
        Debug.Log("Test UI created");
        
        // Set initial state
        SetStand();
    }
    
    // Helper method to create buttons with less magic
    private void CreateSimpleButton(Transform parent, string text, float verticalPosition, UnityAction action)
    {
        // Create button container
        GameObject buttonObj = new GameObject(text + "Button");
        buttonObj.transform.SetParent(parent, false);
        
        RectTransform buttonRect = buttonObj.AddComponent<RectTransform>();
        // verticalPosition is measured down from the top, and each button is 5% of the panel tall.
        // For example, 0.1 gives anchors y 0.85 to 0.9, and 0.8 gives 0.15 to 0.2, leaving a wider
        // gap after Punch at 0.6.
        buttonRect.anchorMin = new Vector2(0.1f, 1 - verticalPosition - 0.05f);
        buttonRect.anchorMax = new Vector2(0.9f, 1 - verticalPosition);
        buttonRect.offsetMin = Vector2.zero;
        buttonRect.offsetMax = Vector2.zero;
        
        Image buttonImage = buttonObj.AddComponent<Image>();
        buttonImage.color = new Color(0.3f, 0.3f, 0.3f, 1);
        
        Button button = buttonObj.AddComponent<Button>();
        button.targetGraphic = buttonImage;
        
        // Create text
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(buttonObj.transform, false);
        
        RectTransform textRect = textObj.AddComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        
        // Check if TMP is available
        bool usingTMP = System.Type.GetType("TMPro.TextMeshProUGUI, Unity.TextMeshPro") != null;
        if (usingTMP)
        {
            TMPro.TextMeshProUGUI tmpText = textObj.AddComponent<TMPro.TextMeshProUGUI>();
            tmpText.text = text;
            tmpText.alignment = TMPro.TextAlignmentOptions.Center;
            tmpText.fontSize = 14;
            tmpText.color = Color.white;
        }
        else
        {
            Text uiText = textObj.AddComponent<Text>();
            uiText.text = text;
            uiText.alignment = TextAnchor.MiddleCenter;
            uiText.fontSize = 14;
            uiText.color = Color.white;
        }
        
        // Add clickable behavior - using explicit UnityAction parameter
        button.onClick.AddListener(action);
        
        Debug.Log("Created button: " + text);
    }
    
    // Direct animation setting methods with explicit debugging
    private void SetStand()
    {
        Debug.Log("Setting animation: Stand");
        chibAnimated.SetAnimation(Pose.Stand, 100);
    }
    
    private void SetWalk()
    {
        Debug.Log("Setting animation: Walk");
        chibAnimated.SetAnimation(Pose.Walk, 100);
    }
    
    private void SetCheer()
    {
        Debug.Log("Setting animation: Cheer");
        chibAnimated.SetAnimation(Pose.Cheering, 100);
        // Invoke finds ResetAnimationPriority by name, so renaming it silently stops the revert.
        // A pending reset is cancelled first, so a second timed button keeps its own delay.
        CancelInvoke("ResetAnimationPriority");
        Invoke("ResetAnimationPriority", 1.0f);
    }
    
    private void SetDance()
    {
        Debug.Log("Setting animation: Dance");
        chibAnimated.SetAnimation(Pose.Dancing, 100);
        CancelInvoke("ResetAnimationPriority");
        Invoke("ResetAnimationPriority", 1.0f);
    }
    
    private void SetBlock()
    {
        Debug.Log("Setting animation: Block");
        chibAnimated.SetAnimation(Pose.Block, 100);
        CancelInvoke("ResetAnimationPriority");
        Invoke("ResetAnimationPriority", 1.0f);
    }
    
    private void SetPunch()
    {
        Debug.Log("Setting animation: Punch");
        chibAnimated.SetAnimation(Pose.Punch, 100); // shorter duration
        CancelInvoke("ResetAnimationPriority");
        Invoke("ResetAnimationPriority", 0.5f);
    }
    
    private void SetRandomSprite()
    {
        Debug.Log("Setting random sprite");
        // Every ChibAnimated is a ChibSprite, so the button does nothing only when none is
        // assigned.
        ChibSprite chibSprite = chibAnimated;
        if (chibSprite != null)
        {
            chibSprite.SetSprite("random");
            chibAnimated.SetAnimation(Pose.Stand, 100);
        }
    }
    
    private void ResetAnimationPriority()
    {
        Debug.Log("Resetting animation priority");
        // Priority is cleared first, and Stand then goes in at 0, below the 100 used by the
        // buttons.
        chibAnimated.ResetPriority();
        chibAnimated.SetAnimation(Pose.Stand, 0);
    }
} 
