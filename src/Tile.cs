using System.Collections.Generic;
using System.Linq;
using Entities;
using Interactables;
using UnityEngine;

/// <summary>
/// One square of the grid (tiles are one unit apart): found from a screen or world point, knows
/// its neighbours and what stands on it, and shows the marks of a path being drawn.
/// </summary>
public class Tile : MonoBehaviour
{
    public enum Animation
    {
        Default,
        Selected,
        Combo,
        Eye,
        Target,
        Arrow
    }

    private static readonly List<Tile> activeTiles = new List<Tile>();
    private static readonly int animationKey = Animator.StringToHash("animation");

    [SerializeField] private Animator mark;

    public Vector3 position => transform.position;

    protected virtual void OnEnable()
    {
        activeTiles.Add(this);
    }

    protected virtual void OnDisable()
    {
        activeTiles.Remove(this);
    }

    public static Tile FromScreenPoint(Vector2 screenPosition)
    {
        RaycastHit hit;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPosition), out hit, float.PositiveInfinity, 1 << Layers.tile))
            return hit.collider.GetComponent<Tile>();
        return null;
    }

    /// <summary>
    /// The active tile within half a unit of the point, on the ground plane; null if none.
    /// </summary>
    public static Tile FromWorldPosition(Vector3 worldPosition)
    {
        foreach (var tile in activeTiles)
        {
            var offset = tile.position - worldPosition;
            if (Mathf.Abs(offset.x) < 0.5f && Mathf.Abs(offset.z) < 0.5f)
                return tile;
        }

        return null;
    }

    /// <summary>
    /// The tiles along the straight line from one point to the other, the first at the start.
    /// </summary>
    public static IEnumerable<Tile> GetTilesBetweenPoints(Vector3 from, Vector3 to)
    {
        from.y = to.y = 0f;
        int steps = Mathf.RoundToInt(Vector3.Distance(from, to));
        var direction = (to - from).normalized;
        for (int i = 0; i <= steps; i++)
        {
            var tile = FromWorldPosition(from + direction * i);
            if (tile != null)
                yield return tile;
        }
    }

    /// <summary>
    /// Whether the other tile is next to this one, across an edge.
    /// </summary>
    public bool HasNeighbor(Tile other)
    {
        if (other == null)
            return false;

        var offset = other.position - position;
        float dx = Mathf.Abs(offset.x), dz = Mathf.Abs(offset.z);
        return (Mathf.Abs(dx - 1f) < 0.1f && dz < 0.1f) || (Mathf.Abs(dz - 1f) < 0.1f && dx < 0.1f);
    }

    /// <summary>
    /// The first living object of type T standing on this tile; the dead do not count.
    /// </summary>
    public T GetObject<T>()
    {
        return GetObjects<T>().FirstOrDefault();
    }

    public bool TryGetObject<T>(out T obj)
    {
        obj = GetObject<T>();
        return obj != null;
    }

    /// <summary>
    /// What the player can act on here: an unused one first, else any.
    /// </summary>
    public IInteractable GetInteractable()
    {
        var interactables = GetObjects<IInteractable>().ToArray();
        return interactables.FirstOrDefault(i => !i.alreadyInteracted) ?? interactables.FirstOrDefault();
    }

    public bool TryGetInteractable(out IInteractable interactable)
    {
        interactable = GetInteractable();
        return interactable != null;
    }

    /// <summary>
    /// The free tiles that follow this one in a direction, up to the first gap, wall, broken
    /// glass or occupied tile.
    /// </summary>
    public Tile[] GetSequencialValidTiles(Vector3 direction)
    {
        var result = new List<Tile>();
        var current = this;
        while (true)
        {
            var next = FromWorldPosition(current.position + direction);
            if (next == null ||
                Entity.HasWall(current.position, next.position) ||
                (next is BreakableTile glass && glass.isFullyBreaked) ||
                next.GetObjects<Entity>().Any(entity => !(entity is Player)))
                break;

            result.Add(next);
            current = next;
        }

        return result.ToArray();
    }

    public void Show()
    {
        mark.gameObject.SetActive(true);
    }

    public void Hide()
    {
        mark.gameObject.SetActive(false);
    }

    public void ShowWithAnimation(Animation animation)
    {
        SetAnimation(animation);
        Show();
    }

    public void SetAnimation(Animation animation)
    {
        mark.SetInteger(animationKey, (int)animation);
    }

    public void UseDefaultAnimation()
    {
        SetAnimation(Animation.Default);
    }

    public void SetDirection(Vector3 direction)
    {
        mark.transform.rotation = Quaternion.LookRotation(direction);
    }

    /// <summary>
    /// Objects of type T on active objects standing on this tile; enemies count only while alive.
    /// </summary>
    private IEnumerable<T> GetObjects<T>()
    {
        return FindObjectsOfType<MonoBehaviour>()
            .Where(behaviour => behaviour is T &&
                                !(behaviour is IEnemy enemy && enemy.isDead) &&
                                FromWorldPosition(behaviour.transform.position) == this)
            .Cast<T>();
    }
}
