/*
 * Connects through FacebookLogin when the connect button is pressed and closes the menu once the
 * login observable emits. Without network reachability it shows a localized error instead and
 * closes after the error menu emits.
 */
using Services;
using UnityEngine;
using UnityEngine.UI;
using Renbevan.LocalizationTool;
using UniRx;
using Sirenix.OdinInspector;
using System;
using Zenject;

namespace Menus.MainMenu
{
    public class FacebookConnectMenu : SimpleMenu<FacebookConnectMenu>
    {
        [SerializeField]
        private Button connectButton;

        [Inject]
        private FacebookLogin facebookLogin;

        [Inject]
        private FacebookLoginChangedSignal loginChangedSignal;

        private void Start()
        {
            connectButton.onClick.AddListener(TryConnect);
        }

        

        private void TryConnect()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                var noNetworkMsg = LocalizationService.GetString("Misc/no network");
                // AddTo(this) disposes the subscription if this menu is destroyed before the error
                // menu emits.
                ErrorMenu.ShowAsObservable(noNetworkMsg)
                    .Subscribe(_ => { Close(); })
                    .AddTo(this);
            }
            else
            {
                facebookLogin.DoLoginAsObservable()
                    .Subscribe(_ => { Close(); })
                    .AddTo(this);
            }
        }

        
    }
}
