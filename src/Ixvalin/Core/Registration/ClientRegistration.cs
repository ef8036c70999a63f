/*
 * Posts serial-and-ISBN registration and validation requests, tagged with the device's unique
 * identifier, to one fixed endpoint. A lazily created hidden singleton component provides the
 * MonoBehaviour needed to run coroutines. Each request method builds a form, starts a coroutine
 * that waits for the response, then hands the text to a result parser or the error callback.
 * Dispose destroys the host object and clears the singleton, so the next access creates a new one.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Logger = UnityEngine.Debug;
using Object = System.Object;
using T = IxvaLin.Core.Registration.ClientRegistration;


namespace IxvaLin.Core.Registration
{
    public class ClientRegistration : MonoBehaviour, IDisposable
    {
        protected const string url = "http://www.registration.example/content/app/php/app.php";
        
        protected static ClientRegistration _instance;

        protected ClientRegistration()
        {
        }

        public static ClientRegistration Instance
        {
            get
            {
                // ReferenceEquals skips Unity's overloaded null check, so a destroyed component
                // still held here would be reused; only Dispose resets it.
                if (ReferenceEquals(_instance, null))
                {
                    // These hide flags keep the host object out of the hierarchy and out of saved
                    // scenes.
                    var obj = new GameObject(typeof(T).Name)
                    {
                        hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.NotEditable
                    };

                    _instance = obj.AddComponent<T>();
                }

                return _instance;
            }
        }

        public void Dispose()
        {
            Destroy(gameObject);

            _instance = null;
        }

        public Coroutine Validate(string serial, string isbn, [NotNull] Action<ValidationResult> callback, [NotNull] Action<String> errorCallback)
        {
            var form = new WWWForm();
            // The function field selects the server operation; the other fields carry the device,
            // serial and ISBN.
            form.AddField("function", "validate");
            form.AddField("device", SystemInfo.deviceUniqueIdentifier);
            form.AddField("serial", serial);
            form.AddField("isbn", isbn);

            var www = new WWW(url, form);

            return StartCoroutine(CheckCoroutine(www, callback, errorCallback));
        }

        public Coroutine Register(string serial, string isbn, [NotNull] Action<RegistrationResult> callback, [NotNull] Action<String> errorCallback)
        {
            var form = new WWWForm();
            form.AddField("function", "register");
            form.AddField("device", SystemInfo.deviceUniqueIdentifier);
            form.AddField("serial", serial);
            form.AddField("isbn", isbn);

            var www = new WWW(url, form);

            return StartCoroutine(CheckCoroutine(www, callback, errorCallback));
        }

        protected IEnumerator CheckCoroutine(WWW www, [NotNull] Action<RegistrationResult> callback, [NotNull] Action<String> erorCallback)
        {
            yield return www;

            // A transport error or an empty body counts as failure, and "UNKNOWN" replaces the
            // error only when it is null.
            if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
                erorCallback(www.error ?? "UNKNOWN");
            else
                callback(RegistrationResult.Parse(www.text));
        }

        /// <summary>
        /// The overload is chosen by the callback type, so Validate's ValidationResult callback
        /// lands here.
        /// </summary>
        protected IEnumerator CheckCoroutine(WWW www, [NotNull] Action<ValidationResult> callback, [NotNull] Action<String> erorCallback)
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
                erorCallback(www.error ?? "UNKNOWN");
            else
                callback(ValidationResult.Parse(www.text));
        }
    }
}
