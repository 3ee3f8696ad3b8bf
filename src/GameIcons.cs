using UnityEngine;

/// <summary>
/// The icons prefab; GlobalContext gives each object that asks for it an instance at its position.
/// </summary>
public class GameIcons : MonoBehaviour
{
}
