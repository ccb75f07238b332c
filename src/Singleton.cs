/*
 * Gives each MonoBehaviour subclass T one lazily found or created instance. Instance first
 * searches the loaded objects, then loads an object named after T's full type name through
 * CachingResources, and last builds a new GameObject with T attached. Whatever it settles on is
 * kept across scene loads.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{

    // Check to see if we're about to be destroyed.
    private static bool applicationIsQuitting = false;
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so every T has its own lock,
    /// cached instance and quitting flag.
    /// </summary>
    private static object _lock = new object();
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }

            lock(_lock)
            {
                if(_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));
     
                    // When more than one T exists, the found object is returned here and the load
                    // and create steps are skipped.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return _instance;
                    }
                    
                    if(_instance == null)
                    {
                        GameObject singleton = null;
                            
                        GameObject missing = CachingResources.Load(typeof(T).ToString(), typeof (GameObject)) as GameObject;
                        if(missing != null)
                        {
                            singleton = Instantiate(missing);
                            if(singleton != null)
                            {
                                _instance = singleton.GetComponent<T>();
                            }
                        }
                        
                        if(singleton == null)
                        {
                            singleton = new GameObject();
                            _instance = singleton.AddComponent<T>();
                            singleton.name = ("(singleton) " + typeof(T).ToString());
                        }
                        
                        DontDestroyOnLoad(singleton);
                    }
                }
     
                return _instance;
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // The flag is never reset, so after this object is destroyed Instance returns null for T
        // for the rest of the run.
        applicationIsQuitting = true;
    }
}

public static class LazyLoadResourceUtils
{
    /// <summary>
    /// Turns an asset path into a Resources-relative one: for
    /// Assets/Game/Resources/Chars/Hero.prefab the greedy prefix match drops everything through the
    /// last /Resources/ and the extension pattern drops .prefab, giving Chars/Hero.
    /// </summary>
    public static string ToResourcePath(this string path)
    {
        path = System.Text.RegularExpressions.Regex.Replace(path, "^/?Assets/?.*/Resources/", string.Empty);
        path = System.Text.RegularExpressions.Regex.Replace(path, @"\.(asset|prefab|\w{3})$", string.Empty);
        return path;
    }
}
