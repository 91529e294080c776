/*
 * Handles one status, KnockedOut: while it lasts the target may be carried, and when it is removed
 * carrying is forbidden again. Other status names are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusComponentService : IStatusComponentService
{
    private Dictionary<string, Type[]> statusToComponentsMap;

    public void OnStatusAdded(GameObject target, string statusName)
    {
        if (statusName == "KnockedOut")
        {
            var carryable = target.GetComponent<Carryable>();
            if (carryable)
            {
                carryable.allowCarrying = true;
            }
        }
    }

    public void OnStatusRemoved(GameObject target, string statusName)
    {
        // Handle status removal
        if (statusName == "KnockedOut")
        {
            var carryable = target.GetComponent<Carryable>();
            if (carryable != null)
            {
                carryable.allowCarrying = false;

                if (carryable.isBeingCarried)
                {
                    // An ongoing carry is ended explicitly here, in addition to clearing
                    // allowCarrying.
                    carryable.EndCarry(false);
                }
            }
        }
    }
}
