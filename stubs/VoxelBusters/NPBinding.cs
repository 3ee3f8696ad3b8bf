// Stands in for VoxelBusters Native Plugins' entry points other than the cloud store (CloudServices.cs):
// no device UI here. The rate-my-app prompt asks its delegate, then writes the prompt's texts to the log;
// the share sheet is written to the log and reported closed; local notifications are kept by id in
// memory and written to the log, none is shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

public static class NPBinding
{
    static NPBinding()
    {
        FrameLoop.Resetting += () =>
        {
            Utility.RateMyApp.Delegate = null;
            NotificationService.scheduled.Clear();
        };
    }

    public static CloudServices CloudServices => CloudServices.Instance;
    public static UtilityBinding Utility { get; } = new UtilityBinding();
    public static NotificationBinding NotificationService { get; } = new NotificationBinding();
    public static UIBinding UI { get; } = new UIBinding();
    public static SharingBinding Sharing { get; } = new SharingBinding();

    public class UtilityBinding
    {
        public RateMyApp RateMyApp { get; } = new RateMyApp();
    }

    public class NotificationBinding
    {
        internal readonly Dictionary<string, DateTime> scheduled = new Dictionary<string, DateTime>();

        public void ScheduleLocalNotification(string id, string title, string body, DateTime fireDate)
        {
            scheduled[id] = fireDate;
            Debug.Log($"NPBinding: notification \"{id}\" scheduled for {fireDate:yyyy-MM-dd HH:mm}: {title} - {body}");
        }

        public void CancelLocalNotification(string id)
        {
            if (scheduled.Remove(id))
                Debug.Log($"NPBinding: notification \"{id}\" cancelled");
        }

        public void CancelAllLocalNotification()
        {
            scheduled.Clear();
            Debug.Log("NPBinding: all local notifications cancelled");
        }
    }

    public class UIBinding
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class SharingBinding
    {
        public void ShowView(ShareSheet sheet, Action<string> onCompletion)
        {
            Debug.Log($"NPBinding: share \"{sheet.Text}\" {sheet.URL}" + (sheet.withScreenShot ? " with a screenshot" : ""));
            onCompletion?.Invoke("closed");
        }
    }
}

namespace VoxelBusters.NativePlugins
{
    public interface IRateMyAppDelegate
    {
        bool CanShowRateMyAppDialog();
        void OnBeforeShowingRateMyAppDialog();
    }

    public class RateMyApp
    {
        public IRateMyAppDelegate Delegate { get; set; }

        /// <summary>Shows the prompt now if the delegate allows it (here: writes it to the log).</summary>
        public void AskForReview()
        {
            if (Delegate != null && !Delegate.CanShowRateMyAppDialog())
                return;
            Delegate?.OnBeforeShowingRateMyAppDialog();
            var s = NPSettings.Utility.RateMyApp;
            Debug.Log($"RateMyApp: {s.Title} / {s.Message} [{s.RateItButtonText}] [{s.RemindMeLaterButtonText}] [{s.DontAskButtonText}]");
        }
    }

    public class RateMyAppSettings
    {
        public int ShowFirstPromptAfterHours { get; set; }
        public int SuccessivePromptAfterHours { get; set; }
        public int SuccessivePromptAfterLaunches { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string DontAskButtonText { get; set; }
        public string RemindMeLaterButtonText { get; set; }
        public string RateItButtonText { get; set; }
    }

    /// <summary>The plugin's settings asset.</summary>
    public static class NPSettings
    {
        public static UtilitySettings Utility { get; } = new UtilitySettings();

        public class UtilitySettings
        {
            public RateMyAppSettings RateMyApp { get; } = new RateMyAppSettings();
        }
    }

    public class ShareSheet
    {
        internal bool withScreenShot;
        public string Text { get; set; }
        public string URL { get; set; }
        public void AttachScreenShot() => withScreenShot = true;
    }
}
