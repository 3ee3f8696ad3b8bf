/*
 * Zenject signal carrying the IEntity that moved, fired by EntityMovementStateMachine.
 */
using Entities;
using Zenject;

public class EntityMoveSignal : Signal<EntityMoveSignal, IEntity> {}
