/*
 * Two empty marker interfaces; IGameService, which the network, object, score, sprite-sheet and
 * status services extend, itself extends IService.
 */
using UnityEngine;

public interface IService
{
}

public interface IGameService : IService
{
}
