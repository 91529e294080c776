/*
 * IStatusComponentService takes calls when a named status is added to or removed from a
 * GameObject.
 */
using TMPro;
using UnityEngine;

public interface IStatusComponentService : IGameService
{
	void OnStatusAdded(GameObject target, string statusName);
	void OnStatusRemoved(GameObject target, string statusName);
}
