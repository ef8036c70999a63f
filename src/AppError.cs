using UnityEngine;

public class AppError : MonoBehaviour
{
    #region Unity Message

    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    #endregion Unity Message
}
