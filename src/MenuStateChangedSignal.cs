/*
 * Zenject signal carrying a Menu and a bool for each menu state change.
 */
using Zenject;

public class MenuStateChangedSignal : Signal<MenuStateChangedSignal, Menu, bool> { }
