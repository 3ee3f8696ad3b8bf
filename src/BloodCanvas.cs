/*
 * Runs the images as a looping crossfade slideshow. Start fades in the first image, then Update
 * adds up frame time and, each time it reaches delayBetweenImages, fades in the next image in the
 * array and wraps back to index 0 after the last one. FadeTo remembers the outgoing image so
 * DOTween fades it to zero alpha while the new one fades to full.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening;

public class BloodCanvas : MonoBehaviour
{
    #region Variables

    public Image[] images;
    private Image previousImage;
    private Image currentImage;

    private float currentFuckingDelay;

    private int currentFuckingIndex;

    public float delayBetweenImages = 1;
    public float currentImageShowDuration = 1;
    public float previousImageHideDuration = 1;

    #endregion

    #region MonoBehaviour

    private void Start()
    {
        if (images.Length > 0)
        {
            FadeTo(images[0]);

            // Start has already shown image 0, so the index moves on to 1 (or wraps to 0 with a
            // single image) before Update's first switch.
            if (++currentFuckingIndex >= images.Length) currentFuckingIndex = 0;
        }
    }

    void Update()
    {
        if (images == null || images.Length == 0) return;

        currentFuckingDelay += Time.deltaTime;

        if (currentFuckingDelay >= delayBetweenImages)
        {
            FadeTo(images[currentFuckingIndex]);

            // The delay is reset rather than reduced, so any time past the threshold in this frame
            // is dropped.
            currentFuckingDelay = 0;

            if (++currentFuckingIndex >= images.Length) currentFuckingIndex = 0;
        }
    }

    #endregion

    #region Custom Methods

    public void FadeTo(Image image)
    {
        previousImage = currentImage;
        currentImage = image;

        if (previousImage != null) previousImage.DOFade(0, previousImageHideDuration);
        if (currentImage != null) currentImage.DOFade(1, currentImageShowDuration);
    }

    #endregion

}
