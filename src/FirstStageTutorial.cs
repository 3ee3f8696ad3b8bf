/*
 * Shows first-stage tutorial HUDs, and a SessionPlayerPrefs key decides whether each one is set
 * up. Start finds the Player and then sets up each tutorial. The walk hint appears 0.25 seconds
 * after the first DialogMenu closes and hides when the player changes tile. The kill hint appears
 * 1.5 seconds after the first trigger entry and hides on the next tile change. AddTo ties every
 * subscription to this component's lifetime.
 */
using UniRx;
using Extensions;
using System;
using UniRx.Triggers;
using UnityEngine;

public class FirstStageTutorial: MonoBehaviour
{
    [SerializeField] private GameObject walkTutorialHud;

    [Space]
    [SerializeField] private Collider killTutorialTrigger;
    [SerializeField] private GameObject killTutorialHud;

    private Player player;
    private const string KEY_TUTORIAL_WALK = "tutorial walk";
    private const string KEY_TUTORIAL_KILL = "tutorial kill";
    private const string KEY_TUTORIAL_DOUBLEKILL = "tutorial double kill";

    private void Start()
    {
        player = FindObjectOfType<Player>();

        SetupKillTutorial();
        SetupWalkTutorial();
        SetupDoubleKillTutorial();
    }

    void SetupWalkTutorial()
    {
        if (SessionPlayerPrefs.HasKey(KEY_TUTORIAL_WALK))
            return;
        // The walk key is set as soon as setup runs, so the hint counts as done even if no dialog
        // ever closes.
        SessionPlayerPrefs.SetKey(KEY_TUTORIAL_WALK);

        MenuManager.instance.OnMenuClosedAsObservable()
            .First(menu => menu is DialogMenu)
            .Delay(TimeSpan.FromSeconds(0.25f))
            .Subscribe(_ => walkTutorialHud.SetActive(true))
            .AddTo(this);
        // This hide subscription has no Take(1), so it keeps setting the HUD inactive on every
        // tile change.
        player.OnChangeTileAsObservable()
            .Subscribe(_ => walkTutorialHud.SetActive(false))
            .AddTo(this);
    }

    void SetupKillTutorial()
    {
        if (SessionPlayerPrefs.HasKey(KEY_TUTORIAL_KILL))
            return;

        killTutorialTrigger.gameObject.OnTriggerEnterAsObservable()
            .Take(1).Delay(TimeSpan.FromSeconds(1.5f))
            .Subscribe(_ => ShowKillTutorial())
            .AddTo(this);
    }

    void SetupDoubleKillTutorial()
    {
        if (SessionPlayerPrefs.HasKey(KEY_TUTORIAL_DOUBLEKILL))
            return;
    }

    void ShowKillTutorial()
    {
        // The kill key is set only when the hint actually shows, so if the trigger is never
        // entered, setup runs again the next time its key is checked.
        SessionPlayerPrefs.SetKey(KEY_TUTORIAL_KILL);

        killTutorialHud.SetActive(true);
        player.OnChangeTileAsObservable()
            .Take(1)
            .Subscribe(_ => killTutorialHud.SetActive(false))
            .AddTo(this);

    }
}
