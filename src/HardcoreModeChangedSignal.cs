/*
 * Zenject signal carrying one bool payload for a hardcore mode change.
 */
using Zenject;

public class HardcoreModeChangedSignal : Signal<HardcoreModeChangedSignal, bool> { }
