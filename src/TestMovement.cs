/*
 * Registers only the sprite and status services for a movement test, with no network or
 * object-manager service; Start does nothing.
 */
using UnityEngine;

public class TestMovement : MonoBehaviour
{
  [SerializeField] private GameObject playerObject;
  private StatusManager playerStatusManager;


  void Awake()
  {
    ServiceLocator.Initialize();
    ServiceLocator.Current.Register<ISpriteLoader>(new SpriteLoaderFromResources());
    ServiceLocator.Current.Register<ISpriteSheetService>(new SpriteSheetService());
    ServiceLocator.Current.Register<IStatusComponentService>(new StatusComponentService());
  }

  void Start()
  {
    
  }
}
