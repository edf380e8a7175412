// Stand-in for the game's own classes that the plugin reads; the host's part sets their state.
using System.Collections.Generic;
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected MonoSingleton( )
    {
        Instance = (T)this;
    }
}

public class StyleHUD : MonoSingleton<StyleHUD>
{
    public int rankIndex;
    public bool comboActive;
}

public class EnemyTracker : MonoSingleton<EnemyTracker>
{
    public List<GameObject> currentEnemies = new List<GameObject>();

    public List<GameObject> GetCurrentEnemies( )
    {
        return currentEnemies;
    }
}
