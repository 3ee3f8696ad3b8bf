/*
 * Tells the player that the chapter at index 4 is available. Confirming selects that page in an
 * open StagesMenu, or opens one there in History mode, and then closes this menu. ShowAsObservable
 * calls Open for each subscriber.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace Menus
{
    public class PrisionAvailableMenu : Menu<PrisionAvailableMenu>
    {
        public void ShowPrision()
        {
            if (StagesMenu.instance != null)
            {
                StagesMenu.instance.SelectTab(4);
            }
            else
            {
                StagesMenu.Show(4, GameMode.History);
            }
            Close();
        }

        public static void Show()
        {
            Open();
        }

        public static IObservable<Unit> ShowAsObservable()
        {
            return Observable.Create<Unit>(observer =>
            {
                Open();
                // The subscriber is completed by the first menu-closed event of this type, which
                // Close produces once its animation ends.
                return instance.OnClosedAsObservable().Subscribe(observer);
            });
        }
    }
}
