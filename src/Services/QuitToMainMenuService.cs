/*
 * Records why the player quit, from which game mode and from which build index, then loads build
 * index 2; the recorded values stay readable afterwards.
 */
using UnityEngine;

namespace Services
{
	public class QuitToMainMenuService
	{
		public QuitToMainMenuService()
		{
		}

		public QuitReason lastQuitReason
		{
			get;
			private set;
		}

		public GameMode lastGameMode
		{
			get;
			private set;
		}

		public int lastBuildIndex
		{
			get;
			private set;
		}

		public void Quit(QuitReason quitReason, GameMode gameMode, int buildIndex)
		{
			lastQuitReason = quitReason;
			lastGameMode = gameMode;
			lastBuildIndex = buildIndex;
			SceneLoader.LoadScene(2);
		}
	}
}
