using UnityEngine;

public class TestBrains : MonoBehaviour
{

    private Vector2 rotationVector2 = new Vector2(0f, 1f); // Initial direction is "Up"

    /// <summary>
    /// Services are registered in Awake so other components can use them in their Start.
    /// </summary>
    void Awake()
    {
        // Initialize the ServiceLocator
        ServiceLocator.Initialize();

        // Register your sprite loader service here
        
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
        ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());

        Debug.Log("ServiceLocator initialized and services registered.");

        
    }

    [SerializeField] private GameObject playerObject;  // Reference to the player object
    private StatusManager playerStatusManager;         // Reference to the StatusManager present on the playerObject

    void Start()
    {
        if (playerObject == null)
        {
            // Try to find by tag
            playerObject = GameObject.FindWithTag("Player");
        }
    }
}
