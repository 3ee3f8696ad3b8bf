/*
 * Asset holding one hardcore level's limits: a turn cap of at least one and a time limit in
 * seconds.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Hardcore/Challenge Data")]
public class HardcoreChallengeData : ScriptableObject {
    [MinValue(1)]
    public int maxTurns = 10;
    [LabelText("Max Time")]
    [SuffixLabel("sec")]
    public float maxTimeInSeconds = 120f;
}
