/*
 * Resets the service locator in Awake and registers sprite and status services for a local grabber
 * scene.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TestObjectGrabber : MonoBehaviour
{
    private void Awake()
    {
        // Service locator.
        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
        ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
        ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());
    }
}
