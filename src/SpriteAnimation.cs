/*
 * Cycles the SpriteRenderer through spritesheet at roughly fps frames per second, looping back to
 * the first sprite after the last.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimation : MonoBehaviour
{
    [DrawWithUnity]
    public Sprite[] spritesheet;

    [MinValue(1)]
    public int fps = 30;

    private int spriteIndex;
    private SpriteRenderer spriteRenderer;
    private float last;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        // At 30 fps the sprite changes only after more than 1/30 s since the last change, and by
        // at most one step per update.
        if (Time.time <= last + (1f / fps))
            return;

        last = Time.time;

        if (spritesheet.Length == 0)
            return;

        if (++spriteIndex >= spritesheet.Length)
            spriteIndex = 0;

        spriteRenderer.sprite = spritesheet[spriteIndex];
    }
}
