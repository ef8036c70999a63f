/*
 * Receives Unity log calls as an ILogHandler and keeps a bounded history of distinct messages for
 * an on-screen Text. Each call builds a Log and either folds it into an existing equal entry by
 * raising that entry's count or appends it. It then drops the oldest entries beyond _maxlog and
 * rebuilds the whole text, one entry per line. Equality covers level, message and stack trace, so
 * repeats collapse; for example, the same warning logged three times appears once with [3].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.Diagnostics
{
  [RequireComponent(typeof(Canvas))]
  public sealed class DebugConsole : MonoBehaviour, ILogHandler
  {
    private GameObject _panel;
    private Text _text;

    [SerializeField]
    private LayoutElement _developer;

    /// <summary>
    /// Kept in insertion order, oldest first; an entry that repeats keeps its original position.
    /// </summary>
    private readonly Queue<Log> _logs = new Queue<Log>();

    [SerializeField]
    private int _maxlog = 200;

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
      var newLog = new Log(logType, string.Format(format, args));
      var log = _logs.FirstOrDefault(l => l.Equals(newLog));
      if (log != null)
      {
        log.count++;
      }
      else
      {
        _logs.Enqueue(newLog);
      }

      // Dequeue removes from the front, so the oldest entries go first; with _maxlog 200, a 201st
      // distinct entry evicts the first.
      while (_logs.Count > _maxlog && _logs.Count > 0)
      {
        _logs.Dequeue();
      }

      // Unity's object test is false when no Text is assigned or it has been destroyed; logs are
      // still collected, just not displayed.
      if (_text)
      {
        _text.text = _logs.Select(l => l.ToString()).Aggregate((a, b) => a + Environment.NewLine + b);
      }
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
      var newLog = new Log(LogType.Exception, exception.Message, exception.StackTrace);
      var log = _logs.FirstOrDefault(l => l.Equals(newLog));
      if (log != null)
      {
        log.count++;
      }
      else
      {
        _logs.Enqueue(newLog);
      }

      while (_logs.Count > _maxlog && _logs.Count > 0)
      {
        _logs.Dequeue();
      }

      if (_text)
      {
        _text.text = _logs.Select(l => l.ToString()).Aggregate((a, b) => a + Environment.NewLine + b);
      }
    }

    private sealed class Log
    {
      private readonly LogType _level;
      private readonly string _content;
      private readonly string _trace;
      /// <summary>
      /// Not part of equality or the hash, so counting repeats does not change how an entry
      /// matches.
      /// </summary>
      public int count;

      public Log(LogType level, string content)
      {
        _level = level;
        _content = content;
        count = 1;
      }

      public Log(LogType level, string content, string trace)
      {
        _level = level;
        _content = content;
        _trace = trace;
        count = 1;
      }

      private bool Equals(Log other)
      {
        return _level == other._level && string.Equals(_content, other._content) && string.Equals(_trace, other._trace);
      }

      public override bool Equals(object obj)
      {
        if (ReferenceEquals(null, obj))
        {
          return false;
        }

        if (ReferenceEquals(this, obj))
        {
          return true;
        }

        return obj.GetType() == GetType() && Equals((Log) obj);
      }

      public override int GetHashCode()
      {
        // Lets the multiply-by-397 mixing wrap on overflow instead of throwing if checked
        // arithmetic is enabled.
        unchecked
        {
          var hashCode = (int) _level;
          hashCode = (hashCode*397) ^ (_content != null ? _content.GetHashCode() : 0);
          hashCode = (hashCode*397) ^ (_trace != null ? _trace.GetHashCode() : 0);
          return hashCode;
        }
      }

      public override string ToString()
      {
        // Rich-text colour tags: red for errors, blue with the stack trace on the next line for
        // exceptions, and yellow for every other level.
        if (_level == LogType.Error)
        {
          return string.Format("<color=red>{0} [{1}]</color>", _content, count);
        }

        if (_level == LogType.Exception)
        {
          return string.Format("<color=blue>{0} [{1}]\r\n{2}</color>", _content, count, _trace);
        }

        return string.Format("<color=yellow>{0} [{1}]</color>", _content, count);
      }
    }
  }
}
