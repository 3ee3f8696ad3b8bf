/*
 * Menu type with an empty body; HardcoreGameManager shows it when the turns run out.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class HardcoreOutOfMovesMenu : SimpleMenu<HardcoreOutOfMovesMenu>
{
    
}
