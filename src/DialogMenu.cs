using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a dialog one line at a time; Next goes to the following line and closes after the last.
/// </summary>
public class DialogMenu : Menu<DialogMenu>
{
    [SerializeField] private TextMeshProUGUI speakerText;
    [SerializeField] private TextMeshProUGUI lineText;
    [SerializeField] private Image portraitImage;
    [SerializeField] private Button nextButton;

    private DialogData data;
    private int lineIndex;

    private void Start()
    {
        nextButton.onClick.AddListener(NextLine);
    }

    /// <summary>
    /// Opens on subscribe and emits once the dialog has closed.
    /// </summary>
    public static IObservable<Unit> ShowAsObservable(DialogData data)
    {
        return Observable.Create<Unit>(observer =>
        {
            Open();
            var menu = instance;
            menu.data = data;
            menu.lineIndex = -1;
            menu.NextLine();
            return menu.OnClosedAsObservable().Subscribe(observer);
        });
    }

    private void NextLine()
    {
        lineIndex++;
        if (lineIndex >= data.lines.Length)
        {
            Close();
            return;
        }

        var line = data.lines[lineIndex];
        speakerText.text = line.speaker;
        lineText.text = line.text.ToString();
        portraitImage.sprite = line.portrait;
    }

    public override void OnBackPressed() => NextLine();
}
