/*
 * Splits actions into loops, one loop per argument; for example, three actions give three loops
 * that each hold one action.
 */
using System;

[Serializable]
public class ZombieLoop
{
    public ZombieAction[] actions;

    public static ZombieLoop[] Create(params ZombieAction[] actions)
    {
        var result = new ZombieLoop[actions.Length];

        for (var i = 0; i < result.Length; i++)
        {
            result[i] = new ZombieLoop
            {
                actions = new[] {actions[i]},
            };
        }

        return result;
    }
}
