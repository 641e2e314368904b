using UnityEngine;

/// <summary>
/// Static fields are separate for each T, so each service type has its own instance and quitting
/// flag.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected GameState _g;
    /// <summary>
    /// Read lazily from DataController on first use, then replaced by GameStateChanged.
    /// </summary>
    protected GameState g
    {
        get
        {
            if (_g == null)
                _g = DataController.Instance.CurrentGameState;
            return _g;
        }

        set
        {
            _g = value;
        }
    }

    private static T _instance;
    private static object _lock = new object();

    public static T Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    // Search for existing instance.
                    _instance = (T)FindObjectOfType(typeof(T));

                    // Once the application is quitting, lookup returns null instead
                    // of creating a new object that would be left over at shutdown.
                    if (applicationIsQuitting)
                    {
                        return null;
                    }

                    // There probably shouldn't be more than one instance ever, but if there is,
                    // since this is a singleton, the most likely thing is that we have a bug somewhere.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[Singleton] Something went really wrong  - there should never be more than 1 singleton! Reopening the scene might fix it.");
                        // With duplicates, whichever instance FindObjectOfType found first is
                        // returned.
                        return _instance;
                    }

                    // Instance is still not found, meaning it's not attached to a game object
                    // in the scene, so we have to create do it ourselves.
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = typeof(T).ToString();

                        // Make sure it's applied when in play mode.
                        if (Application.isPlaying)
                        {
                            // Singleton will persist until application quit.
                            DontDestroyOnLoad(singleton);
                        }

                        Debug.Log("[Singleton] An instance of " + typeof(T) +
                            " is needed in the scene, so '" + singleton +
                            "' was created with DontDestroyOnLoad.");
                    }
                }

                return _instance;
            }

        }
    }

    protected virtual void GameStateChanged(GameState gs)
    {
        g = gs;
    }
    /// <summary>
    /// Subclasses overriding Awake must call base.Awake, or they stop receiving game state changes.
    /// </summary>
    protected virtual void Awake()
    {
        DataController.Instance.OnGameStateChanged.Add(GameStateChanged);
    }

    [System.NonSerialized]
    protected static bool applicationIsQuitting = false;


    /// <summary>
    /// Destroying an instance during play does not set the quitting flag.
    /// </summary>
    public virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Set at quit, so later lookups of this T that find nothing return null.
    /// </summary>
    protected virtual void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
}
