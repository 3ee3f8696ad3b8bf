/*
 * Cross-fades the background forever. Starting from the first image, it waits delayToNextImage,
 * picks a random other non-null image, fades the current one out and the next one in over
 * transitionTime, and repeats.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuBackgroundTransition : MonoBehaviour
{
	[SerializeField] private Image[] images;
	[SerializeField] private float delayToNextImage;
	[SerializeField] private float transitionTime;

	private Image currentImage;
	private Image nextImage;
	
	private IEnumerator Start()
	{
		currentImage = images[0];
		
		while (true)
		{
			yield return new WaitForSeconds(delayToNextImage);

			nextImage = GetNextImage();
			
			// The coroutine waits for the fade to finish, and OnComplete makes the faded-in image
			// current for the next round.
			yield return DOTween.Sequence()
				.Join(currentImage.DOFade(0f, transitionTime))
				.Join(nextImage.DOFade(1f, transitionTime))
				.OnComplete(() => currentImage = nextImage)
				.WaitForCompletion();
		}
	}

	private Image GetNextImage()
	{
		Image image;

		do
		{
			// Draws again until the pick is non-null and differs from the current image, so at
			// least two non-null images are needed for the loop to end.
			var randomIndex = Random.Range(0, images.Length);
			image = images[randomIndex];
		}
		while (image == null || image == currentImage);

		return image;
	}
}
