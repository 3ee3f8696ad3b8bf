/*
 * Converts a scene build index into zero-based chapter and level positions by searching the
 * AllStages chapters, checking both normal and hardcore stages. Evaluate combines the two lookups,
 * and ChapterLevelStruct prints them one-based.
 */
using System;
using ApplicationSetup.Stages;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Services
{
	[Serializable]
	public struct ChapterLevelStruct
	{
		public int chapterIndex;
		public int levelIndex;

		public ChapterLevelStruct(int chapterIndex, int levelIndex)
			: this()
		{
			this.chapterIndex = chapterIndex;
			this.levelIndex = levelIndex;
		}

		public override string ToString()
		{
			// Example: chapterIndex 0 and levelIndex 2 print "Chapter 1, Level 3".
			return string.Format("Chapter {0}, Level {1}", chapterIndex + 1, levelIndex + 1);
		}
	}

	public class SceneBuildIndexUtilService
	{
		private readonly AllStages allStages;

		public SceneBuildIndexUtilService(AllStages allStages)
		{
			this.allStages = allStages;
		}

		public ChapterLevelStruct Evaluate(int sceneIndex)
		{
			return new ChapterLevelStruct(GetChapterIndex(sceneIndex), GetStageIndex(sceneIndex));
		}

		public int GetChapterIndex(int sceneIndex)
		{
			for (int i = 0; i < allStages.chapters.Length; i++)
			{
				var stages = allStages.chapters[i].stages;
				var hardcoreStages = allStages[i].hardcoreStages;

				for (int j = 0; j < stages.Length; j++)
				{
					if (stages[j].buildIndex == sceneIndex)
						return allStages[i].index;

					// When hardcoreStages is non-empty it is indexed by j, so it needs at least as
					// many entries as stages, and a hardcore match gives the same position as the
					// normal stage.
					if (hardcoreStages.Length > 0 && hardcoreStages[j].buildIndex == sceneIndex)
						return allStages[i].index;
				}
			}

			Debug.LogErrorFormat("Não foi encontrado nenhum capitulo com buildIndex \"{0}\"", sceneIndex);
			// -1 marks a build index found in no chapter; GetStageIndex also returns -1 but does
			// not log.
			return -1;
		}

		[Pure]
		public int GetStageIndex(int sceneIndex)
		{
			for (int i = 0; i < allStages.Count; i++)
			{
				for (int j = 0; j < allStages[i].stages.Length; j++)
				{
					if (allStages[i].stages[j].buildIndex == sceneIndex)
						return j;

					var hardcoreStages = allStages[i].hardcoreStages;
					if (hardcoreStages.Length > 0 && hardcoreStages[j].buildIndex == sceneIndex)
						return j;
				}
			}

			return -1;
		}

		[Pure]
		public ChapterLevelStruct EvaluateCurrentScene()
		{
			return Evaluate(SceneManager.GetActiveScene().buildIndex);
		}
	}
}
