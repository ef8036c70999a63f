/*
 * Start-up module that registers the app with the WeChat and Weibo sharing SDKs, using the IDs
 * from the default configuration, and reports each outcome on the event center. It raises a
 * Started event on entry and a Finished event on exit. During execution it raises one registration
 * event per service, carrying true or false. A failed registration is logged as a warning, but the
 * module still yields ModuleState.Success.
 */
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxvaLin.App
{
    public class AppEntry : MonoModule<AppEntry>
    {
        protected override void OnEnter()
        {
            base.OnEnter();
            EventCenter.RaiseEvent(this, "AppEntry/Started");
        }

        protected override IEnumerator OnExecute()
        {
            // Waits for the end of the current frame before either registration is attempted.
            yield return new WaitForEndOfFrame();

            //Wechat sharing register
            if (SingleInstance<Core.WeChat.WeChatWrapper>.Instance.Register(Configuration.Default.App.WeChatID, null))
            {
                EventCenter.RaiseEvent(this, "AppEntry/WeChat Registered", true);
            }
            else
            {
                EventCenter.RaiseEvent(this, "AppEntry/WeChat Registered", false);

                Debug.LogWarning("WeChat register failed");
            }

            //Weibo sharing register
            if (SingleInstance<Core.Weibo.WeiboWrapper>.Instance.Register(Configuration.Default.App.WeiboID, false))
            {
                EventCenter.RaiseEvent(this, "AppEntry/Weibo Registered", true);
            }
            else
            {
                EventCenter.RaiseEvent(this, "AppEntry/Weibo Registered", false);
                Debug.LogWarning("Weibo register failed");
            }

            yield return ModuleState.Success;
        }

        protected override void OnExit()
        {
            base.OnExit();
            EventCenter.RaiseEvent(this, "AppEntry/Finished");
        }
    }
}
