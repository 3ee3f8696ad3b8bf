/*
 * Serializable record of one stage's progress; its score counts the goals met (finishing, finding
 * the clue and killing all enemies), from 0 to 3.
 */
using System;
using UnityEngine;

[Serializable]
public struct StageScoreData
{
	[Header("Setup")]
	public int levelIndex;

	[Header("Stage progress")]
	public bool finished;
	public bool clueFound;
	public bool killedAllEnemies;

	public StageScoreData(int levelIndex, bool finished, bool clueFound, bool killedAllEnemies)
	{
		this.levelIndex = levelIndex;
		this.finished = finished;
		this.clueFound = clueFound;
		this.killedAllEnemies = killedAllEnemies;
	}

	public int score
	{
		get
		{
			// Example: finished and clueFound set but killedAllEnemies false gives a score of 2.
			int amount = 0;

			if (finished)
				amount++;

			if (clueFound)
				amount++;

			if (killedAllEnemies)
				amount++;

			return amount;
		}
	}

	public static StageScoreData Empty(int level)
	{
		return new StageScoreData(level, false, false, false);
	}

	public static StageScoreData Full(int level)
	{
		return new StageScoreData(level, true, true, true);
	}
}
