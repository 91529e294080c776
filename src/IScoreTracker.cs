/*
 * IScoreTracker exposes per-entity scores and an event carrying an entity and an int.
 */
using System;

public interface IScoreTracker : IGameService
{
	event Action<BaseEntity, int> OnScoreUpdated;
	int GetScore(BaseEntity fighter);
}
