/*
 * Declares an empty menu whose behaviour comes entirely from SimpleMenu.
 */
using UnityEngine;

namespace Menus.MainMenu
{
    public class ThanksForPlayMenu : SimpleMenu<ThanksForPlayMenu>
    {
    }
}
