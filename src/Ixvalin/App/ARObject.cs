/*
 * Holds the inspector settings of one piece of AR content and wires its runtime parts together. On
 * Awake it adds an ARObjectController, plus an ARMovieController when enableVideo is set; the
 * fields are internal, so code in the same assembly can read them. It passes its lifecycle calls
 * on to each embedded AREventListener, first making itself their owner, because those listeners
 * are plain serializable objects that get no Unity messages of their own. The playback methods
 * send Unity messages to the components on this GameObject, and the event methods raise the
 * configured EventWrapper entries.
 */
using IxvaLin.App.Event;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvaLin.App
{
    public sealed class ARObject : MonoBehaviour
    {
        /// <summary>
        /// 物体父节点类型。
        /// </summary>
        public enum ParentType
        {
            /// <summary>
            /// 图像识别角标
            /// </summary>
            ImageTarget,
            /// <summary>
            /// 主相机
            /// </summary>
            MainCamera,
            /// <summary>
            /// 无
            /// </summary>
            None,
        }
        
        public enum RotateAxis
        {
            World,
            Self,
        }
        
        public enum VideoRenderer
        {
            RawImage,
            Sprite,
            Mesh,
        }

        [SerializeField]
        internal ParentType parent;
        [SerializeField]
        internal bool enableOverlay;
        [SerializeField]
        internal float overlayDuration = 0.5f;
        [SerializeField]
        internal Vector3 overlayPosition;
        [SerializeField]
        internal Vector3 overlayRotation;
        [SerializeField]
        internal bool interactable;
        [SerializeField]
        internal Transform targetTransform;
        [SerializeField]
        internal Bounds interactionBounds;
        [SerializeField]
        internal bool enableBounce;
        [SerializeField]
        internal float bounceDuration = 0.15f;
        [SerializeField]
        internal bool enableRotate;
        [SerializeField]
        internal RotateAxis rotateAxis;
        [SerializeField]
        internal bool freezeX;
        [SerializeField]
        internal bool freezeY;
        [SerializeField]
        internal float rotateSpeed = 0.8f;
        [SerializeField]
        internal bool enableZoom;
        [SerializeField]
        internal float zoomSpeed = 0.8f;
        [SerializeField]
        internal float minZoom = 0.5f;
        [SerializeField]
        internal float maxZoom = 1.5f;
        [SerializeField]
        internal bool enableMove;
        [SerializeField]
        internal float moveSpeed = 0.8f;
        [SerializeField]
        internal bool enableInput;
        [SerializeField]
        internal Vector2UnityEvent onClick;
        [SerializeField]
        internal Vector2UnityEvent onDoubleClick;
        [SerializeField]
        internal bool enableVideo = false;
        [SerializeField]
        internal VideoRenderer videoRenderer;
        [SerializeField]
        internal RawImage image;
        [SerializeField]
        internal SpriteRenderer sprite;
        [SerializeField]
        internal MeshRenderer mesh;

        /// <summary>
        /// The mesh of the model this object holds (set by DatabaseLoader).
        /// </summary>
        internal Mesh modelMesh;

        [SerializeField]
        internal UnityEngine.Events.UnityEvent onError;
        [SerializeField]
        internal UnityEngine.Events.UnityEvent onLoad;
        [SerializeField]
        internal UnityEngine.Events.UnityEvent onStop;
        [SerializeField]
        internal UnityEngine.Events.UnityEvent onPlay;

        [SerializeField]
        internal string key;
        [SerializeField]
        internal bool autoPlay;
        [SerializeField]
        internal bool loop = true;
        [SerializeField]
        internal bool fullscreen;
        [SerializeField]
        internal AREventListener[] arEventListeners;
        [SerializeField]
        internal EventWrapper[] arEventSenders;

        /// <summary>
        /// The controllers are added at runtime rather than stored on the prefab; enableVideo is
        /// read only here, so setting it after Awake adds no movie controller.
        /// </summary>
        private void Awake()
        {
            gameObject.AddComponent(typeof(ARObjectController));
            if (enableVideo)
            {
                gameObject.AddComponent(typeof(ARMovieController));
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so targetTransform
        /// defaults to this object's own transform.
        /// </summary>
        private void Reset()
        {
            targetTransform = transform;
        }

        /// <summary>
        /// owner is set before OnEnable so that a listener can look up the TargetHandler above this
        /// object when it filters found and lost events.
        /// </summary>
        private void OnEnable()
        {
            foreach (AREventListener eventListener in arEventListeners)
            {
                eventListener.owner = this;
                eventListener.OnEnable();
            }
        }

        /// <summary>
        /// Listeners with the Global or OneTime options register here, after Awake and OnEnable
        /// have run.
        /// </summary>
        private void Start()
        {
            foreach (AREventListener eventListener in arEventListeners)
            {
                eventListener.Start();
            }
        }

        /// <summary>
        /// Only Self listeners act on this call; Global and OneTime ones stay registered until
        /// OnDestroy.
        /// </summary>
        private void OnDisable()
        {
            foreach (AREventListener eventListener in arEventListeners)
            {
                eventListener.OnDisable();
            }
        }

        private void OnDestroy()
        {
            foreach (AREventListener eventListener in arEventListeners)
            {
                eventListener.OnDestroy();
            }
        }

        /// <summary>
        /// SendMessage calls the named method on every MonoBehaviour on this GameObject; with its
        /// default options, Unity logs an error if none of them has that method.
        /// </summary>
        public void TogglePlay()
        {
            SendMessage("OnTogglePlay");
        }

        public void Play()
        {
            SendMessage("OnPlay");
        }

        public void Pause()
        {
            SendMessage("OnPause");
        }

        public void Stop()
        {
            SendMessage("OnStop");
        }

        /// <summary>
        /// The video key travels as the message's single argument.
        /// </summary>
        public void PlayOther(string videoKey)
        {
            SendMessage("OnPlayOther", videoKey);
        }

        public void Restart()
        {
            SendMessage("OnRestart");
        }

        public void ToggleFullScreen()
        {
            SendMessage("OnToggleFullScreen");
        }

        /// <summary>
        /// The flag travels as the message's single argument.
        /// </summary>
        public void SetFullScreen(bool value)
        {
            SendMessage("OnSetFullScreen", value);
        }

        /// <summary>
        /// index is zero-based into arEventSenders; an index outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SendEvent(int index)
        {
            arEventSenders[index].Send();
        }

        /// <summary>
        /// Raises every configured sender in array order.
        /// </summary>
        public void SendAllEvents()
        {
            foreach (EventWrapper arEventSender in arEventSenders)
            {
                arEventSender.Send();
            }
        }
    }
}
