/*
 * Kills any IEntity that enters this trigger after a 0.25 s delay: zombies and players get a gas
 * death, and any other entity type logs an error.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UniRx;
using UnityEngine;

public class KillOnEnter : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		var entity = other.GetComponent<IEntity>();
		if (entity == null)
		{
			return;
		}

		// AddTo ties the timer to this component, so it is dropped if this object is destroyed
		// before it fires.
		Observable.Timer(
			System.TimeSpan.FromSeconds(0.25f))
			.Subscribe(_ =>
			{
				if (entity is Zombie)
				{
					(entity as Zombie).Die(null, ZombieDeathType.Gas);
				}
				else if (entity is Player)
				{
					(entity as Player).DieByGas();
				}
				else
				{
					Debug.LogError($"Não foi definida uma morte para o \"{entity.GetType()}\"", this);
				}
			})
			.AddTo(this);
	}
}
