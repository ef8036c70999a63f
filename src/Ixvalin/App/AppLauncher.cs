/*
 * Boots the application as a set of modules: Start installs each module, links them with Chain
 * calls and launches AppEntry last. It also forwards every EventCenter event to
 * NotificationWrapper for Android broadcast. When the user allows it, unhandled exceptions are
 * sent on as crash reports. As a string event listener, it stops and relaunches modules on user
 * actions. The listener is registered in OnEnable and removed in OnDisable, while the global
 * handlers added in Start are removed in OnDestroy.
 */
using System.Collections.Generic;
using IxvaLin.App.Event;
using IxvaLin.Core;
using IxvaLin.Core.Event;
using IxvaLin.Core.Module;
using UnityEngine.SceneManagement;
using Debug = IxvaLin.Debug;
using Object = UnityEngine.Object;

namespace IxvaLin.App
{
    public class AppLauncher : ModuleControllerBase, IEventListener<string>
    {
        // ReSharper disable once NotAccessedField.Local
        private static Dictionary<string, int> ci;
        /// <summary>
        /// Holds the exact delegate added to EventCenter.EventHandler so that OnDestroy can remove
        /// it.
        /// </summary>
        private System.Action<IxvaLin.Core.Event.Event> _notify;
        
        private void OnEnable()
        {
            /*
             * 注册监听。
             * 如果没有监听的对象实现了IEventListener<string>接口，
             * 则应用退出时需要注销监听。例如OnDestroy中调用EventCenter.UnRegisterListener<string>(instance)
             */
            EventCenter.RegisterListener(this);
        }

        private void Start()
        {
            // 处理未捕获异常
            Debug.UnhandledExceptionhandler += DebugOnUnhandledExceptionhandler;

            // 注册模块
            Install<AppEntry>();
            Install<VersionChecker>();
            Install<DataUpdater>();
            Install<DatabaseLoader>();
            Install<VuforiaLauncher>();
            Install<TargetTracker>();
            Install<AppExit>();
            Install<DatabseChecker>();
            
            // 初始化广播监听器
            MonoMessenger<NotificationWrapper>.Instance.Register();
            // The broadcast receiver is registered before any event is forwarded, and the Notify
            // delegate is kept in _notify so it can be removed later.
            EventCenter.EventHandler += _notify = MonoMessenger<NotificationWrapper>.Instance.Notify;

            // 串联模块
            Chain<AppEntry, VersionChecker, AppExit>();
            Chain<VersionChecker, DataUpdater, VuforiaLauncher>();
            Chain<DataUpdater, VuforiaLauncher, AppExit>();
            Chain<VuforiaLauncher, DatabaseLoader, AppExit>();
            Chain<DatabaseLoader, TargetTracker, AppExit>();
            Chain<TargetTracker, AppExit>();
            
            // 启动模块
            Launch<AppEntry>();
        }

        // 注册未捕获异常的回调函数
        private void DebugOnUnhandledExceptionhandler(string condition, string stackTrace)
        {
            // The preference is read on each exception, so a change takes effect without a
            // restart.
            if (!Preference.EnableHelpImprove) return;
            
            Debug.SendCrashReport(condition, stackTrace);
        }

        // 监听通知
        public void Invoke(Event<string> @event)
        {
            // Names are matched exactly; any other event is ignored.
            switch (@event.Name)
            {
                case "UserActions/Start DataUpdater":
                    // Running modules are stopped before the data update is launched on its own.
                    StopAll();
                    Object.Destroy(Vuforia.VuforiaRenderer.Instance.VideoBackgroundTexture);
                    Launch<DataUpdater>();
                    break;
                case "UserActions/Restart Application":
                    StopAll();
                    Launch<AppEntry>();
                    break;
                // Unlike the two cases above, nothing is stopped before the checker launches.
                case "Preference/Data Check Started":
                    Launch<DatabseChecker>();
                    break;
            }
        }

        private void OnDisable()
        {
            // 注销监听
            EventCenter.UnRegisterListener(this);
        }

        private void OnDestroy()
        {
            // The global handlers added in Start go with this component, so a later Start adds
            // them once.
            Debug.UnhandledExceptionhandler -= DebugOnUnhandledExceptionhandler;
            EventCenter.EventHandler -= _notify;
        }
    }
}
