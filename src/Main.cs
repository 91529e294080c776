using Unity.Netcode;
using UnityEngine;

public class Main : MonoBehaviour
{
  public static Main instance { get; private set; }

  /// <summary>
  /// Awake is called when the script instance is being loaded.
  /// </summary>
  private void Awake()
  {
    // Only the first instance survives; later copies destroy their whole GameObject before
    // registering anything.
    if (instance == null)
    {
      instance = this;
    }
    else
    {
      Destroy(gameObject);
      return;
    }

    // Initialize the Service Locator
    ServiceLocator.Initialize();

    // Register services
    ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
    ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    ServiceLocator.Current.Register<INetworkService>(new NetworkService());
    ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());
    if (networkObjectManager)
    {
      ServiceLocator.Current.Register<IObjectManager>(networkObjectManager);
    }
    else
    {
      Debug.LogError("NetworkObjectManager is not assigned in Main.cs. Please assign it in the inspector.");
    }
    Debug.Log("[Main] Services Constructed and awaiting initialization...");
  }

  [SerializeField] public NetworkObjectManager networkObjectManager;
  /// <summary>
  /// Start is called on the frame when a script is enabled just before
  /// any of the Update methods are called the first time.
  /// </summary>
  private void Start()
  {
    // Services are registered in Awake and initialised in Start, so every component's Awake can
    // look them up first.
    ServiceLocator.Get<INetworkService>().Initialize();
    Debug.Log("[Main] Services Initialized");
  }
}
