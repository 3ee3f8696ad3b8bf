/*
 * One clue card: Constructor stores the clue and its stage index and copies the clue's image,
 * title and body into the UI.
 */
using ApplicationSetup.Stages;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Menus.MainMenu.Clues
{
	public class ChapterClueDisplay : MonoBehaviour
	{
		[SerializeField]
		private Image image;
		
		
		[SerializeField]
		private TextMeshProUGUI titleText;    
		
		[SerializeField]
    	private TextMeshProUGUI bodyText;

		[ReadOnly] [ShowInInspector] [HideInEditorMode]
		public ClueFile clueFile { get; private set; }

		/// <summary>
		/// Position of the stage within its chapter, which ChapterCluesFoundMenu reads for its page
		/// header.
		/// </summary>
		public int stageIndex { get; private set; }

		public void Constructor(ClueFile clueFile, int stageIndex)
		{
			this.clueFile = clueFile;
			this.stageIndex = stageIndex;
			SetClue(clueFile);
		}

		private void SetClue(ClueFile clue)
		{
			
		    image.sprite = clue.image;			
		
			titleText.text = clue.titleText;						
			bodyText.text = clue.bodyText;
		}		

	}
}
