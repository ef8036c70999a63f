// Stand-in for the Vuforia VideoPlayback sample's VideoPlayerHelper (the native video player bridge): a player over a
// real file (path, file:// or http URL; length and size from the MP4 header) with the sample's state machine
// NOT_READY → READY → PLAYING / PLAYING_FULLSCREEN → PAUSED / STOPPED / REACHED_END, ERROR; playback time is the player
// loop's time (Time.time).
using UnityEngine;
using UnityStub;

public partial class VideoPlayerHelper
{
    public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR, PLAYING_FULLSCREEN }

    public enum MediaType { ON_TEXTURE, FULLSCREEN, ON_TEXTURE_FULLSCREEN }

    private bool _initialized, _playOnReady;
    private MediaFile _file;
    private MediaType _type;
    private MediaState _state = MediaState.NOT_READY;
    private float _position, _seekOnReady, _clock;

    public bool Init()
    {
        if (_initialized) return false;
        _initialized = true;
        return true;
    }

    public bool Deinit()
    {
        if (!_initialized) return false;
        Unload();
        _initialized = false;
        return true;
    }

    /// <summary>Opens the video; false when the player is not initialised or a local file does not exist.</summary>
    public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition)
    {
        if (!_initialized) return false;
        Unload();
        MediaFile file = MediaFile.Open(filename);
        if (file.Done && file.Error != null && file.Error.StartsWith("file not found"))
        {
            Debug.LogError("VideoPlayerHelper: " + file.Error);
            return false;
        }
        _file = file;
        _type = requestedType;
        _playOnReady = playOnTextureImmediately && IsPlayableOnTexture();
        _seekOnReady = seekPosition;
        _state = MediaState.NOT_READY;
        return true;
    }

    public bool Unload()
    {
        bool had = _file != null;
        _file = null;
        _state = MediaState.NOT_READY;
        _position = 0;
        return had;
    }

    public bool IsPlayableOnTexture() => _file != null && _type != MediaType.FULLSCREEN;

    /// <summary>The texture the frames are drawn into (no frames are decoded here).</summary>
    public bool SetVideoTextureID(int iTextureId) => _file != null;

    public MediaState GetStatus()
    {
        Advance();
        return _state;
    }

    /// <summary>Updates the video texture from the current frame and answers the state.</summary>
    public MediaState UpdateVideoData() => GetStatus();

    /// <summary>Length in seconds.</summary>
    public float GetLength() => _file != null && _file.Done && _file.Error == null ? _file.Length : 0;

    public bool Play(bool fullScreen, float seekPosition)
    {
        Advance();
        if (_file == null || _state == MediaState.ERROR || _state == MediaState.NOT_READY) return false;
        if (seekPosition >= 0) _position = Mathf.Min(seekPosition, _file.Length);
        if (_state == MediaState.REACHED_END && seekPosition < 0) _position = 0;
        _state = fullScreen ? MediaState.PLAYING_FULLSCREEN : MediaState.PLAYING;
        _clock = Time.time;
        return true;
    }

    public bool Pause()
    {
        Advance();
        if (_state != MediaState.PLAYING && _state != MediaState.PLAYING_FULLSCREEN) return false;
        _state = MediaState.PAUSED;
        return true;
    }

    public bool Stop()
    {
        Advance();
        if (_file == null || _state == MediaState.NOT_READY || _state == MediaState.ERROR) return false;
        _state = MediaState.STOPPED;
        _position = 0;
        return true;
    }

    public bool SeekTo(float position)
    {
        Advance();
        if (_file == null || !_file.Done || _file.Error != null) return false;
        _position = Mathf.Clamp(position, 0, _file.Length);
        return true;
    }

    /// <summary>Position in seconds.</summary>
    public float GetCurrentPosition()
    {
        Advance();
        return _position;
    }

    private void Advance()
    {
        if (_file == null) return;
        if (_state == MediaState.NOT_READY)
        {
            if (!_file.Poll()) return;
            if (_file.Error != null)
            {
                Debug.LogError("VideoPlayerHelper: " + _file.Error);
                _state = MediaState.ERROR;
                return;
            }
            _state = MediaState.READY;
            _position = Mathf.Clamp(_seekOnReady, 0, _file.Length);
            if (_playOnReady) Play(false, -1);
            return;
        }
        if (_state != MediaState.PLAYING && _state != MediaState.PLAYING_FULLSCREEN) return;
        _position += Time.time - _clock;
        _clock = Time.time;
        if (_position < _file.Length) return;
        _position = _file.Length;
        _state = MediaState.REACHED_END;
    }
}
