/*
 * Mirrors Unity log output into a UI Text. A handler registered with
 * Application.logMessageReceived appends each message as rich text coloured by its LogType, and
 * HandlerCommand takes typed input from an InputField.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.Core.UI
{
    internal class Console : MonoBehaviour
    {
        [SerializeField] private Text _text;

        private void Awake()
        {
            // Removed again in OnDestroy, so a destroyed console no longer receives messages.
            Application.logMessageReceived += ApplicationOnLogMessageReceived;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= ApplicationOnLogMessageReceived;
        }

        private void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            string color;
            // Stack traces are dropped for errors, exceptions, warnings and plain logs; only
            // asserts keep theirs in the small italic line.
            switch (type)
            {
                case LogType.Error:
                case LogType.Exception:
                    color = "#FF0000FF"; // Red
                    stackTrace = null;
                    break;

                case LogType.Warning:
                    color = "#F0FF00FF"; // Yellow
                    stackTrace = null;
                    break;

                case LogType.Log:
                    color = "#FFFFFFFF"; // White
                    stackTrace = null;
                    break;

                case LogType.Assert:
                    color = "#008AFFFF"; // Blue
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Appends rather than replaces, so the Text holds the whole history. Each entry is a
            // dash, the message, then the stack trace line, which is empty when the trace was
            // dropped.
            _text.text += $"- <color={color}>{condition}\n<i><size=12>{stackTrace}</size></i></color>\n";
        }

        public void HandlerCommand(InputField input)
        {
            // With no case besides default, every command logs the warning, which the log handler
            // then appends to this console in yellow before the field is cleared.
            switch (input.text)
            {
                default:
                    Debug.LogWarning("Unknown command");
                    break;
            }

            input.text = string.Empty;
        }
    }
}
