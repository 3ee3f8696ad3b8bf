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
    /// The sprite is stored after Open and applied at once, so a menu that has already started
    /// shows it too.
    /// </summary>
    public static void Show(Sprite imageSprite)
    {
        Open(true);
        instance.image.sprite = instance.imageSprite = imageSprite;
    }
}
