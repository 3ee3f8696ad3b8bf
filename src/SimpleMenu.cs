using System;
using UniRx;

/// <summary>
/// A menu that needs nothing to open: Show and Hide open and close its single instance.
/// </summary>
public abstract class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
{
    public static void Show()
    {
        Open();
    }

    public static void Hide()
    {
        Close();
    }

    /// <summary>
    /// Opens on subscribe and emits once when the menu closes.
    /// </summary>
    public static IObservable<Unit> ShowAsObservable()
    {
        return Observable.Create<Unit>(observer =>
        {
            Open();
            return instance.OnClosedAsObservable().Subscribe(observer);
        });
    }
}
