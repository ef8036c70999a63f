/*
 * Polls mouse and touch input every frame and reports it through C# events: press, release, single
 * and double click, drag, and two-finger down, move and up. Listeners subscribe to these events
 * and convert screen positions with ToWorld or ToRay, which use cam or fall back to Camera.main.
 */
using IxvaLin.Core;
using UnityEngine;

namespace IxvaLin.App
{
    public class InputController : MonoInstance<InputController>
    {
        public event System.Action<Vector3> OnClick;
        public event System.Action<Vector3> OnDoubleClick;
        public event System.Action<Vector3> OnTouchDown;
        public event System.Action<Vector3> OnTouchUp;
        public event System.Action<Vector3> OnTouchMove;
        public event System.Action<Vector3, Vector3> OnDuoTouchDown;
        public event System.Action<Vector3, Vector3> OnDuoTouchUp;
        public event System.Action<Vector3, Vector3> OnDuoTouchMove;

        /// <summary>
        /// Real time in seconds of the last release, compared with duration to tell a double click;
        /// it starts at 0.
        /// </summary>
        protected float lastClick;
        protected float duration = 0.5f;
        protected int clickCount;
        /// <summary>
        /// The press position, kept so that OnClick reports where the press began rather than where
        /// it ended.
        /// </summary>
        protected Vector3 pos;

        public Camera cam;

        /// <summary>
        /// Falls back to Camera.main when no camera is set in the inspector.
        /// </summary>
        void Start()
        {
            if (!cam)
            {
                cam = Camera.main;
            }
        }
	
        // Update is called once per frame
        private void Update()
        {
            if (Input.GetMouseButtonDown(0)) // 鼠标输入按下
            {
                pos = Input.mousePosition;
                if (OnTouchDown != null)
                {
                    OnTouchDown(Input.mousePosition);
                }
            }
            else if (Input.GetMouseButtonUp(0))// 鼠标输入抬起
            {
                if (OnTouchUp != null)
                {
                    OnTouchUp(Input.mousePosition);
                }

                // Example: releases at 10.0 and 10.3 seconds. The first is 10 seconds after
                // lastClick 0, which is above 0.5, so OnClick fires with the press position. The
                // second is 0.3 seconds apart, so OnDoubleClick fires with the release position. A
                // double click therefore also raises OnClick for its first tap, and a third
                // release at 10.6 counts as another double click.
                ++clickCount; // 记录点击次数
                if (Time.realtimeSinceStartup - lastClick > duration) // 标记时间差
                {
                    if (OnClick != null)
                    {
                        OnClick(pos); // 时间差足够则算进单击
                    }

                    clickCount = 0; // 重置点击次数
                }
                else if (clickCount == 1) // 判断双击
                {
                    if (OnDoubleClick != null)
                    {
                        OnDoubleClick(Input.mousePosition);
                    }

                    clickCount = 0; // 重置点击次数
                }

                lastClick = Time.realtimeSinceStartup; // 重设时间差
            }
            else if (Input.GetMouseButton(0) && OnTouchMove != null && Input.touchCount < 2) // 鼠标输入保持/触摸输入变化
            {
                OnTouchMove(Input.mousePosition);
            }
        
            // Began outranks Moved, and Moved outranks Ended: if one finger lands while the other
            // moves, only OnDuoTouchDown fires. Touch positions are Vector2 and arrive with z set
            // to 0.
            if (Input.touchCount == 2)
            {
                var touch1 = Input.GetTouch(0);
                var touch2 = Input.GetTouch(1);
                if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began) // 双指按下
                {
                    if (OnDuoTouchDown != null)
                    {
                        OnDuoTouchDown(touch1.position, touch2.position);
                    }
                }
                else if(touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved) // 双指保持/双指变化
                {
                    if (OnDuoTouchMove != null)
                    {
                        OnDuoTouchMove(touch1.position, touch2.position);
                    }
                }
                else if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended) // 双指抬起
                {
                    if (OnDuoTouchUp != null)
                    {
                        OnDuoTouchUp(touch1.position, touch2.position);
                    }
                }
            }
        }

        /// <summary>
        /// The z of position is the distance in front of the camera, so a screen position with z 0
        /// gives a perspective camera's own position.
        /// </summary>
        public Vector3 ToWorld(Vector3 position)
        {
            // Unity objects override ==, but ?? does not use it, so the bool test is taken: a
            // destroyed cam gives way to Camera.main.
            return (cam ? cam : Camera.main).ScreenToWorldPoint(position);
        }

        /// <summary>
        /// Uses the same camera fallback as ToWorld.
        /// </summary>
        public Ray ToRay(Vector3 position)
        {
            return (cam ? cam : Camera.main).ScreenPointToRay(position);
        }
    }
}
