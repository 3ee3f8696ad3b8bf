/*
 * Zenject signal carrying a single bool, named for Facebook login changes.
 */
using Zenject;

public class FacebookLoginChangedSignal : Signal<FacebookLoginChangedSignal, bool> {}
