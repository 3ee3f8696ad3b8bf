using System.Linq;
using UnityEngine;
using UniRx;
using Firebase.Messaging;

#pragma warning disable 0618

public static class GamePlayerSettings
{
    static class K
    {
        public const string LANGUAGE = "language";
        public const string DISABLE_AUDIO = "disable_audio";
        public const string DISABLE_MUSIC = "disable_music";
        public const string DISABLE_NOTIFICATION = "disable_notification";
    }

    public static readonly StringReactiveProperty language;
    public static readonly BoolReactiveProperty disableAudio;
    public static readonly BoolReactiveProperty disableMusic;
    public static readonly BoolReactiveProperty disableNotification;

    static GamePlayerSettings()
    {
        language = new StringReactiveProperty(
            PlayerPrefs.GetString(K.LANGUAGE, null) //e.g. "English" "Portuguese"
        );

        disableAudio = new BoolReactiveProperty(PlayerPrefs.GetInt(K.DISABLE_AUDIO, 0) == 1);
        disableMusic = new BoolReactiveProperty(PlayerPrefs.GetInt(K.DISABLE_MUSIC, 0) == 1);
        disableNotification = new BoolReactiveProperty(PlayerPrefs.GetInt(K.DISABLE_NOTIFICATION, 0) == 1);

        SelfBind();
    }

    static void SelfBind()
    {
        disableAudio.Subscribe(disable => { AudioListener.volume = disable ? 0 : 1; });
        disableNotification.Skip(1).Subscribe(ToggleNotification);

        language.Skip(1).Subscribe(_ => Save());
        disableAudio.Skip(1).Subscribe(_ => Save());
        disableMusic.Skip(1).Subscribe(_ => Save());
        disableNotification.Skip(1).Subscribe(_ => Save());
    }

    static void ToggleNotification(bool state)
    {
        // Ativar ou Desativar recebimento de PUSH/FCM
        // Obs.: Já inscrito no serviço necessita apenas alterar esta config
        //Se estiver ativado faça os seguintes passos para SOLICITAR PERMISSÃO - Android NÃO necessita.
        FirebaseMessaging.TokenRegistrationOnInitEnabled = !state;

#if !UNITY_STANDALONE && !UNITY_EDITOR
        if(state == false && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("Requisitando permissão do usuario para exibir notificações");
            FirebaseMessaging.RequestPermissionAsync();
        }
#endif

        if (state && NPBinding.NotificationService != null)
            NPBinding.NotificationService.CancelAllLocalNotification();
        
        Debug.Log("Notificações alteradas para: " + !state);
    }

    static void Save()
    {
        PlayerPrefs.SetString(K.LANGUAGE, language.Value);
        PlayerPrefs.SetInt(K.DISABLE_AUDIO, disableAudio.Value ? 1 : 0);
        PlayerPrefs.SetInt(K.DISABLE_MUSIC, disableMusic.Value ? 1 : 0);
        PlayerPrefs.SetInt(K.DISABLE_NOTIFICATION, disableNotification.Value ? 1 : 0);
    }
}
