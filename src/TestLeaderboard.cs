/*
 * Prepares a leaderboard test scene. Awake registers the same services as Main plus the assigned
 * score tracker as IScoreTracker. Start then initializes the network service, which depends on
 * Awake's registration having already run.
 */
using Unity.Netcode;
using UnityEngine;

public class TestLeaderboard : NetworkBehaviour {

[SerializeField] public NetworkObjectManager networkObjectManager;
[SerializeField] public NetworkScoreTracker NetworkScoreTracker;
  // Awake is called when the script instance is being loaded.
  private void Awake()
  {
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
    // Without an assigned tracker, nothing is registered as IScoreTracker and only an error is
    // logged.
    if (NetworkScoreTracker)
    {
      ServiceLocator.Current.Register<IScoreTracker>(NetworkScoreTracker);
    }
    else
    {
      Debug.LogError("NetworkScoreTracker is not assigned in Main.cs. Please assign it in the inspector.");
    }
  }

  void Start (){
    // Initialize network service
    ServiceLocator.Get<INetworkService>().Initialize();
  }
  
}
