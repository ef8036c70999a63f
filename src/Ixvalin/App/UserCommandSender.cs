/*
 * UI-facing component whose public methods each raise one event on the event center, with this
 * component as the sender, mostly under fixed UserActions names. SendCommand raises whatever name
 * it is given. OpenUrl, ToggleCamera, ToggleCollection and ShareScreenShot attach their argument
 * as event data. The Delayed variants start a coroutine that waits 0.3 seconds before raising the
 * matching pause or resume event.
 */
using IxvaLin.Core.Event;
using System;
using System.Collections;
using UnityEngine;

namespace IxvaLin.App
{
    public class UserCommandSender : MonoBehaviour
    {
        /// <summary>
        /// The string is used unchanged as the event name, so it must exactly match a name a
        /// listener expects, such as UserActions/Close Target.
        /// </summary>
        public void SendCommand(string cmd)
        {
            EventCenter.RaiseEvent(this, cmd);
        }

        public void OpenUrl(string url)
        {
            EventCenter.RaiseEvent(this, "UserActions/Open Browser", url);
        }

        public void AllowUpdate()
        {
            EventCenter.RaiseEvent(this, "UserActions/Allow Update Data");
        }

        public void RestartApp()
        {
            EventCenter.RaiseEvent(this, "UserActions/Restart Application");
        }

        public void PauseTrack()
        {
            EventCenter.RaiseEvent(this, "UserActions/Pause Tracking");
        }

        public void ResumeTrack()
        {
            EventCenter.RaiseEvent(this, "UserActions/Resume Tracking");
        }

        public void PauseCamera()
        {
            EventCenter.RaiseEvent(this, "UserActions/Pause Camera");
        }

        public void ResumeCamera()
        {
            EventCenter.RaiseEvent(this, "UserActions/Resume Camera");
        }

        public void CloseTarget()
        {
            EventCenter.RaiseEvent(this, "UserActions/Close Target");
        }

        public void ToggleCamera(bool front)
        {
            EventCenter.RaiseEvent(this, "UserActions/Switch Camera", front);
        }

        public void ToggleCollection(bool favorite)
        {
            EventCenter.RaiseEvent(this, "UserActions/Toggle Collection Item", favorite);
        }

        public void TakeScreenShot()
        {
            EventCenter.RaiseEvent(this, "UserActions/Take Screenshot");
        }

        public void SaveScreenShot()
        {
            EventCenter.RaiseEvent(this, "UserActions/Save Screenshot");
        }

        public void ShareScreenShot(string social)
        {
            // The network name is lower-cased first, so Weibo and WEIBO both send weibo.
            EventCenter.RaiseEvent(this, "UserActions/Share Screenshot", social.ToLower());
        }

        public void ResumeCameraDelayed()
        {
            RunDelayedAction(ResumeCamera, .3f);
        }

        public void PauseCameraDelayed()
        {
            RunDelayedAction(PauseCamera, .3f);
        }

        public void ResumeTrackDelayed()
        {
            RunDelayedAction(ResumeTrack, .3f);
        }

        public void PauseTrackDelayed()
        {
            RunDelayedAction(PauseTrack, .3f);
        }

        /// <summary>
        /// Each call starts an independent coroutine on this component, so calling twice raises the
        /// event twice. Deactivating or destroying the GameObject stops any pending coroutines
        /// before they fire.
        /// </summary>
        private void RunDelayedAction(Action action, float delay)
        {
            StartCoroutine(RunDelayedActionCoroutine(action, delay));
        }

        private IEnumerator RunDelayedActionCoroutine(Action action, float delay)
        {
            // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the action waits
            // until time runs again.
            yield return new WaitForSeconds(delay);
            action();
        }
    }
}
