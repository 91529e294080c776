using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;

public class TestCamera : MonoBehaviour
{
    /// <summary>
    /// Sets up services in Awake so they exist before any Start; the loader is registered before
    /// SpriteSheetService, whose constructor fetches it.
    /// </summary>
    void Awake()
    {
        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }
}
