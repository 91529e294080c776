using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class Utils
{
    /// <summary>
    /// Results keep the order of the tags given; an object would appear twice if two given tags
    /// both match it.
    /// </summary>
    public static GameObject[] GetObjectsByTags(params string[] tags)
    {
        List<GameObject> objects = new List<GameObject>();
        foreach (string tag in tags)
        {
            // Null and empty tags are skipped; an unknown tag is passed on to
            // FindGameObjectsWithTag.
            if (tag != null && !string.IsNullOrEmpty(tag))
            {
                objects.AddRange(GameObject.FindGameObjectsWithTag(tag));
            }
        }
        return objects.ToArray();
    }

    public static GameObject GetRandomObjectByTags(params string[] tags)
    {
        GameObject[] objects = GetObjectsByTags(tags);
        if (objects.Length == 0)
        {
            return null;
        }
        // Returns null when no tag matches anything; the int overload of Random.Range excludes the
        // upper bound, so the index stays in range.
        return objects[Random.Range(0, objects.Length)];
    }

    public static BoxCollider CreateMatchingBoxCollider(CharacterController characterController, bool flat = false)
    {
        if (characterController == null)
        {
            return null;
        }

        return CreateMatchingBoxCollider(characterController.gameObject, flat);
    }

    /// <summary>
    /// Creates a BoxCollider on the target GameObject that approximates its CharacterController.
    /// If flat is true, the BoxCollider's Y size is set to 0.1 and its center's Y is offset so that its bottom aligns with
    /// the bottom of the CharacterController.
    /// </summary>
    /// <param name="targetObject">The GameObject with a CharacterController whose dimensions will be used to create the BoxCollider.</param>
    /// <param name="flat">If true, the BoxCollider size will be flattened to a height of 0.1 and positioned at the bottom of the CharacterController.</param>
    /// <returns>The created BoxCollider component.</returns>
    public static BoxCollider CreateMatchingBoxCollider(GameObject targetObject, bool flat = false)
    {
        if (targetObject == null)
        {
            return null;
        }

        CharacterController controller = targetObject.GetComponent<CharacterController>();
        // An existing BoxCollider is reused and resized rather than a second one added.
        BoxCollider boxCollider = AddComponentIfNotExists<BoxCollider>(targetObject);

        if (controller != null)
        {
            if (flat)
            {
                float halfHeight = controller.height / 2f;
                Vector3 newCenter = controller.center;
                // Adjust Y so the collider's bottom aligns with the CharacterController's bottom.
                newCenter.y = controller.center.y - halfHeight + 0.05f;
                boxCollider.center = newCenter;
                // Flatten the collider (only the height is changed).
                boxCollider.size = new Vector3(controller.radius * 2, 0.1f, controller.radius * 2);
            }
            else
            {
                boxCollider.center = controller.center;
                boxCollider.size = new Vector3(controller.radius * 2, controller.height, controller.radius * 2);
            }
        }
        else
        {
            boxCollider.center = Vector3.zero;
            // Without a CharacterController a fixed 1x2x1 box, or a 1x0.1x1 flat one, is centred
            // on the object.
            boxCollider.size = flat ? new Vector3(1, 0.1f, 1) : new Vector3(1, 2, 1);
        }

        return boxCollider;
    }

    public static void RemoveComponentIfExists<T>(GameObject target) where T : Component
    {
        T component = target.GetComponent<T>();
        if (component != null)
        {
            // Destroy takes effect at the end of the frame, so the component is still found by
            // GetComponent until then.
            Object.Destroy(component);
        }
    }

    public static T AddComponentIfNotExists<T>(GameObject target) where T : Component
    {
        T component = target.GetComponent<T>();
        if (component == null)
        {
            component = target.AddComponent<T>();
        }
        return component;
    }
}
