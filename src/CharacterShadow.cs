using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CharacterShadow : MonoBehaviour
{
    [SerializeField] private GameObject shadowPrefab; // Assign your shadow prefab in the inspector
    [SerializeField] private Vector3 shadowOffset = new Vector3(0f, 0f, -.3f); // Offset for the shadow
    [SerializeField] private float shadowScale = 1; // Scale of the shadow


    private Transform shadowTransform;
    private DecalProjector decalProjector;

    void Start()
    {
        // Without a prefab that has a DecalProjector, no shadow is made and Update does nothing.
        if (shadowPrefab == null)
        {
            Debug.LogError("No shadow prefab assigned.");
            return;
        }

        if (shadowPrefab.GetComponent<DecalProjector>() == null)
        {
            Debug.LogError("Shadow prefab must have a DecalProjector component.");
            return;
        }

        // Check if there is already an empty object called "Shadows" in the scene
        GameObject shadowsParent = GameObject.Find("Shadows");
        if (shadowsParent == null)
        {
            // Create a new empty object called "Shadows"
            shadowsParent = new GameObject("Shadows");
        }

        // Instantiate the shadow and parent it to the "Shadows" object
        GameObject shadowInstance = Instantiate(shadowPrefab, shadowsParent.transform);
        shadowInstance.name = gameObject.name + "'s Shadow";
        
        shadowTransform = shadowInstance.transform;

        decalProjector = shadowInstance.GetComponent<DecalProjector>();

        
        Transform camTransform = Camera.main.transform;

        // The offset is mirrored for characters beyond the camera on Z, so the shadow falls on the
        // same side as seen from the camera.
        if (transform.position.z > camTransform.position.z)
        {
            shadowOffset.z = -shadowOffset.z;
        }

        
    }

    void Update()
    {
        if (shadowTransform != null)
        {
            // Shadows are not children of the character, so they are moved every frame to follow.
            shadowTransform.position = transform.position + shadowOffset;

            // Adjust size/scale of the shadow
            if (decalProjector != null)
            {
                decalProjector.size = new Vector3(shadowScale, shadowScale, decalProjector.size.z);
            }
        }

        
    }

    void OnDestroy()
    {
        if (shadowTransform != null)
            Destroy(shadowTransform.gameObject);
    }
}
