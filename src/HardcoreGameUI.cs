/*
 * Scene component exposing the two hardcore HUD texts, which HardcoreContext binds by Id.
 */
using TMPro;
using UnityEngine;

public class HardcoreGameUI : MonoBehaviour {
    public TextMeshProUGUI moveCounterText;
    public TextMeshProUGUI timerText;
}
