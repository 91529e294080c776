/*
 * Prepares a networked spell test scene: Awake clears saved PlayerPrefs, creates the service
 * locator and registers the sprite, network, status and object manager services, and Start then
 * initializes the network service.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestSpellCastingNetworked : NetworkBehaviour
{
  [SerializeField]
  public NetworkObjectManager networkObjectManager;

  private void Awake()
  {
    PlayerPrefs.DeleteAll();
    ServiceLocator.Initialize();
    ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
    ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    ServiceLocator.Current.Register<INetworkService>(new NetworkService());
    ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService()); // Register the StatusComponentService
    // Without an assigned manager, IObjectManager is not registered and only an error is logged.
    if (networkObjectManager)
    {
      ServiceLocator.Current.Register<IObjectManager>(networkObjectManager);
    }
    else
    {
      Debug.LogError("NetworkObjectManager is not assigned in Main.cs. Please assign it in the inspector.");
    }
  }
  private void Start()
  {
    ServiceLocator.Get<INetworkService>().Initialize();
  }
}
