/*
 * Sets up services at startup. Awake wipes PlayerPrefs and registers implementations in
 * ServiceLocator, and Start initializes the network service, relying on Unity running every Awake
 * before Start.
 */
using Unity.Netcode;
using UnityEngine;

public class TestNetworkService : NetworkBehaviour
{
  [SerializeField]
  public NetworkObjectManager networkObjectManager;

  private void Awake()
  {
    // Clear all player prefs
    PlayerPrefs.DeleteAll();
    
    // Must precede the Register calls that use Current.
    ServiceLocator.Initialize();
    ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
    ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    ServiceLocator.Current.Register<INetworkService>(new NetworkService());
    ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());

    // If no manager is assigned in the inspector, only an error is logged and IObjectManager stays
    // unregistered.
    if (networkObjectManager)
      ServiceLocator.Current.Register<IObjectManager>(networkObjectManager);
    else
      Debug.LogError("NetworkObjectManager is not assigned in Main.cs. Please assign it in the inspector.");
  }

  private void Start()
  {
    ServiceLocator.Get<INetworkService>().Initialize();
  }
}
