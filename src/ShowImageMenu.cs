using UnityEngine;
using UnityEngine.UI;

public class ShowImageMenu : Menu<ShowImageMenu>
{
    public Image image;
    private Sprite imageSprite;

    // Start is called before the first frame update
    private void Start()
    {
        image.sprite = imageSprite;
    }

    public static void Show()
    {
        Open(true);
    }
    
    /// <summary>
    /// The sprite is stored after Open; Start applies it, so it is shown only if Start has not yet
    /// run.
    /// </summary>
    public static void Show(Sprite imageSprite)
    {
        Open(true);
        instance.imageSprite = imageSprite;
    }
}
