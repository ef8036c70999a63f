// Stand-in for Easy Movie Texture's MediaPlayerCtrl: a video player component over a real file (path, file:// or
// http URL). Load opens the file (its length and size come from the MP4 header), the state machine
// NOT_READY → READY → PLAYING/PAUSED/STOPPED/END runs on the player loop's time, with the ready/first-frame/end/error
// callbacks. The video texture (frame-sized, blank: no decoder) is given to the m_TargetMaterial objects.
using UnityEngine;
using UnityEngine.UI;
using UnityStub;

public partial class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    public enum MEDIAPLAYER_ERROR
    {
        MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200, MEDIA_ERROR_IO = -1004, MEDIA_ERROR_MALFORMED = -1007,
        MEDIA_ERROR_TIMED_OUT = -110, MEDIA_ERROR_UNSUPPORTED = -1010, MEDIA_ERROR_SERVER_DIED = 100, MEDIA_ERROR_UNKNOWN = 1
    }

    public delegate void VideoEnd();
    public delegate void VideoReady();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);
    public delegate void VideoFirstFrameReady();

    public string m_strFileName = "";
    public GameObject[] m_TargetMaterial;
    public bool m_bFullScreen;
    public bool m_bAutoPlay = true;
    public bool m_bLoop;

    public VideoReady OnReady;
    public VideoEnd OnEnd;
    public VideoError OnVideoError;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    private MEDIAPLAYER_STATE _state = MEDIAPLAYER_STATE.NOT_READY;
    private MediaFile _file;
    private Texture2D _texture;
    private float _position;
    private bool _playRequested, _firstFrame;

    private void Start()
    {
        if (_file == null && !string.IsNullOrEmpty(m_strFileName)) Load(m_strFileName);
    }

    private void Update()
    {
        if (_state == MEDIAPLAYER_STATE.NOT_READY && _file != null && _file.Poll()) Prepared();
        if (_state != MEDIAPLAYER_STATE.PLAYING) return;
        if (!_firstFrame)
        {
            _firstFrame = true;
            OnVideoFirstFrameReady?.Invoke();
        }
        // Position advances by Time.deltaTime here, so it freezes when Time.timeScale is 0 and
        // follows the frame clock, while the plugin's position comes from its native player.
        _position += Time.deltaTime;
        if (_position < _file.Length) return;
        if (m_bLoop)
        {
            _position = _file.Length > 0 ? _position % _file.Length : 0;
            return;
        }
        _position = _file.Length;
        _state = MEDIAPLAYER_STATE.END;
        OnEnd?.Invoke();
    }

    private void Prepared()
    {
        if (_file.Error != null)
        {
            Debug.LogError("MediaPlayerCtrl: " + _file.Error);
            _state = MEDIAPLAYER_STATE.ERROR;
            // The codes come only from opening the file here: a missing file or a failed download
            // gives MEDIA_ERROR_IO, a missing movie header gives MEDIA_ERROR_UNSUPPORTED, and the
            // extra code is always MEDIA_ERROR_UNKNOWN. The plugin passes on the platform player's
            // own error codes instead.
            OnVideoError?.Invoke(_file.Error.StartsWith("unsupported") ? MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED : MEDIAPLAYER_ERROR.MEDIA_ERROR_IO,
                MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
            return;
        }
        _state = MEDIAPLAYER_STATE.READY;
        _texture = new Texture2D(_file.Width > 0 ? _file.Width : 16, _file.Height > 0 ? _file.Height : 16) { name = m_strFileName };
        foreach (GameObject go in m_TargetMaterial ?? new GameObject[0])
        {
            if (!go) continue;
            RawImage raw = go.GetComponent<RawImage>();
            if (raw) raw.texture = _texture;
            else if (go.GetComponent<Renderer>() is Renderer r && r) r.material.mainTexture = _texture;
        }
        OnReady?.Invoke();
        if ((m_bAutoPlay || _playRequested) && _state == MEDIAPLAYER_STATE.READY) Play();
    }

    public void Load(string strFileName)
    {
        UnLoad();
        m_strFileName = strFileName;
        _file = MediaFile.Open(strFileName);
    }

    public void UnLoad()
    {
        _file = null;
        _state = MEDIAPLAYER_STATE.NOT_READY;
        _position = 0;
        _playRequested = _firstFrame = false;
        if (_texture) Destroy(_texture);
        _texture = null;
    }

    public void Play()
    {
        switch (_state)
        {
            case MEDIAPLAYER_STATE.NOT_READY:
                _playRequested = _file != null;
                break;
            case MEDIAPLAYER_STATE.END:
            case MEDIAPLAYER_STATE.STOPPED:
                _position = 0;
                _state = MEDIAPLAYER_STATE.PLAYING;
                break;
            case MEDIAPLAYER_STATE.READY:
            case MEDIAPLAYER_STATE.PAUSED:
                _state = MEDIAPLAYER_STATE.PLAYING;
                break;
        }
    }

    public void Pause()
    {
        if (_state == MEDIAPLAYER_STATE.PLAYING) _state = MEDIAPLAYER_STATE.PAUSED;
        else if (_state == MEDIAPLAYER_STATE.NOT_READY) _playRequested = false;
    }

    public void Stop()
    {
        if (_state == MEDIAPLAYER_STATE.PLAYING || _state == MEDIAPLAYER_STATE.PAUSED || _state == MEDIAPLAYER_STATE.END)
        {
            _state = MEDIAPLAYER_STATE.STOPPED;
            _position = 0;
        }
        else if (_state == MEDIAPLAYER_STATE.NOT_READY) _playRequested = false;
    }

    public void SeekTo(int iSeek)
    {
        if (_file != null && _file.Done && _file.Error == null) _position = Mathf.Clamp(iSeek / 1000f, 0, _file.Length);
    }

    public MEDIAPLAYER_STATE GetCurrentState() => _state;

    /// <summary>Length in milliseconds (0 until ready).</summary>
    public int GetDuration() => _file != null && _file.Done && _file.Error == null ? (int)(_file.Length * 1000) : 0;

    /// <summary>Position in milliseconds.</summary>
    public int GetSeekPosition() => (int)(_position * 1000);

    public Texture2D GetVideoTexture() => _texture;

    private void OnDestroy() => UnLoad();
}
