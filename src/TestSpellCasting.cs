using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TestSpellCasting : MonoBehaviour
{
  [SerializeField]
  private GameObject playerObject; // Reference to the player object
  private StatusManager playerStatusManager; // Reference to the player's status manager
  private Vector2 rotationVector2 = new Vector2(0, 1);
  private void Awake()
  {
    // Services must be registered in Awake so components asking for them in Start find them.
    ServiceLocator.Initialize();
    // The sprite loader goes in before the sprite sheet service, so the service can look it up.
    ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
    ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService()); // Register the StatusComponentService
    Debug.Log("ServiceLocator initialized and services registered.");
  }

  private void Start()
  {
    // Find the Player object with the "Player" tag
    if (playerObject == null)
    {
      // Used only when nothing is assigned in the inspector; it stays null if no object has the
      // Player tag.
      playerObject = GameObject.FindWithTag("Player");
    }
  }
}
