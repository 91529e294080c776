/*
 * Toggles a door's open state each time F is pressed and fires the matching animator trigger.
 */
using UnityEngine;

namespace PridaTia
{
    public class PridaTia_Examples_Door : MonoBehaviour
    {
        private bool isOpen = false;

        public Animator doorAnimator;
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.F))
            {
                ToggleDoor();
            }
        }

        public void ToggleDoor()
        {
            isOpen = !isOpen;
            // isOpen is flipped first, so the first toggle sends Open.
            doorAnimator.SetTrigger(isOpen ? "Open" : "Close");
        }


    }
}
