/*
 * A test bootstrap that builds the ServiceLocator in Awake, registering sprite, network and status
 * services plus the inspector-assigned object manager and score tracker, then starts networking in
 * Start.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Multiplayer.Playmode;
using System.Linq;        // for the Contains(string) call

public class TestNetworkLoginUi : NetworkBehaviour
{
    [SerializeField] public NetworkObjectManager networkObjectManager;
    [SerializeField] public NetworkScoreTracker NetworkScoreTracker;

    [SerializeField] private BaseEntity testBarFighter;

    void Awake()
    {
        ServiceLocator.Initialize();

        // Register Services
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService()); // → needs ISpriteLoader        // ← Register first
        ServiceLocator.Current.Register<INetworkService>(new NetworkService());
        ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());
        
        // Register scorekeeping if exists
        if (networkObjectManager)
            ServiceLocator.Current.Register<IObjectManager>(networkObjectManager);
        else
            Debug.LogError("NetworkObjectManager is not assigned in Main.cs. Please assign it in the inspector.");

        // Unity's bool conversion treats an unassigned or destroyed component as false, so in that
        // case no score tracker is registered.
        if (NetworkScoreTracker)
        {
            ServiceLocator.Current.Register<IScoreTracker>(NetworkScoreTracker);
        }
        else
            Debug.LogError("NetworkScoreTracker is not assigned in Main.cs. Please assign it in the inspector.");

    }
    
    /// <summary>
    /// Initialize runs here, after every Awake registration, so NetworkService finds the
    /// IObjectManager registered above.
    /// </summary>
    private void Start()
    {
        //  NETWORK: Start the network service to connect or host
        ServiceLocator.Get<INetworkService>().Initialize();
        
        Invoke(nameof(PerformTestActions), 1f);


    }
    
    void PerformTestActions()
    {
    }
}
