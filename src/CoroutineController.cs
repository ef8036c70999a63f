/*
 * Creates a GameObject holding one CoroutineController on first access to Instance. Dispose
 * destroys that component and clears the reference, so the next access creates a new one.
 */
using UnityEngine;

public class CoroutineController : MonoBehaviour
{
    private static CoroutineController _instance;

    public static CoroutineController Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = new GameObject("CoroutineController").AddComponent<CoroutineController>();
            }
            return _instance;
        }
    }

    public static void Dispose()
    {
        if (_instance)
        {
            Destroy(_instance);
            _instance = null;
        }
    }
}
