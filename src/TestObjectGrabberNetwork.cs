/*
 * Sets up a networked test scene. Awake clears PlayerPrefs, resets the locator and registers the
 * services, including the object manager assigned in the inspector. Start then initializes the
 * network service, which by then is registered.
 */
using Unity.Netcode;
using UnityEngine;

public class TestObjectGrabberNetwork : NetworkBehaviour
{
    [SerializeField] public NetworkObjectManager networkObjectManager;

    private void Awake()
    {
        // Deletes every saved PlayerPrefs key each time this object awakes.
        PlayerPrefs.DeleteAll();

        // Service locator.
        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
        ServiceLocator.Current.Register<INetworkService>(new NetworkService());
        ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());

        // If the field is unassigned, registration is skipped, and a later Get<IObjectManager>
        // logs a missing service.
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
        // Run Network.
        ServiceLocator.Get<INetworkService>().Initialize();
    }
}
