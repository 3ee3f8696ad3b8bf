using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

/// <summary>
/// Shows an item just picked up in front of the camera, then flies it to its place in the UI and
/// closes. Built fluently: Show().SetPrefab(..).SetFinalUIPos(..).RunAsObservable().
/// </summary>
public class ItemShowOffMenu : Menu<ItemShowOffMenu>
{
    [SerializeField] private float showTime = 1.5f;
    [SerializeField] private float flyTime = 0.5f;

    private GameObject prefab;
    private Func<Vector3> finalUIPos;

    public static ItemShowOffMenu Show()
    {
        Open();
        return instance;
    }

    public ItemShowOffMenu SetPrefab(GameObject prefab)
    {
        this.prefab = prefab;
        return this;
    }

    public ItemShowOffMenu SetFinalUIPos(Func<Vector3> finalUIPos)
    {
        this.finalUIPos = finalUIPos;
        return this;
    }

    /// <summary>
    /// Emits once the item has reached the UI and the menu has closed.
    /// </summary>
    public IObservable<Unit> RunAsObservable()
    {
        return Observable.Create<Unit>(observer =>
        {
            var cameraTransform = Camera.main.transform;
            var item = Instantiate(prefab, cameraTransform.position + cameraTransform.forward * 2f, Quaternion.identity);
            var closed = OnClosedAsObservable().Subscribe(observer);
            DOTween.Sequence()
                .AppendInterval(showTime)
                .Append(item.transform.DOMove(ScreenToWorld(finalUIPos()), flyTime))
                .AppendCallback(() =>
                {
                    Destroy(item);
                    Close();
                });
            return closed;
        });
    }

    /// <summary>
    /// The UI position is in screen pixels; the item flies to the point 2 units in front of the camera under it.
    /// </summary>
    private static Vector3 ScreenToWorld(Vector3 screenPosition)
    {
        screenPosition.z = 2f;
        return Camera.main.ScreenToWorldPoint(screenPosition);
    }

    /// <summary>
    /// Left empty: the show-off ends by itself.
    /// </summary>
    public override void OnBackPressed() { }
}
