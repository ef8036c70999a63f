/*
 * Shutdown module that unloads the scene named vuforia and then asks Unity to quit the
 * application.
 */
using IxvaLin.Core.Module;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxvaLin.App
{
    public class AppExit : MonoModule<AppExit>
    {
        protected override IEnumerator OnExecute()
        {
            SceneManager.UnloadScene("vuforia");
            Application.Quit();

            yield break;
        }
    }
}
