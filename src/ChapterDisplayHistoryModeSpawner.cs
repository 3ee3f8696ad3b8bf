/*
 * Component whose Start and Update callbacks are empty and do nothing.
 */
using UnityEngine;

public class ChapterDisplayHistoryModeSpawner : MonoBehaviour
{
    
    void Start()
    {   
    }

    void Update()
    {   
    }
}
