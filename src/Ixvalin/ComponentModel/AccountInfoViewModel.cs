/*
 * Keeps the signed-in user's session in a binary file under Application.persistentDataPath, so a
 * later launch can restore it. When OnUserStateChanged gets a user, it rewrites the file with a
 * version tag, the expiration, the token, uuid, name and email, in that order. When it gets null,
 * it deletes the file. When the application reaches Loaded, the same fields are read back in the
 * same order. A file with a different version tag or a past expiration is rejected, and an
 * accepted one becomes UserData. The sign-out command queues SignOutComplete and then sets
 * UserData to null.
 */
using System;
using System.IO;
using UnityEngine;
using Ixvalin.WebApi;
using Ixvalin.ComponentModel.EventSystem;

namespace Ixvalin.ComponentModel
{
    public sealed class AccountInfoViewModel : ApplicationViewModel
    {
        /// <summary>
        /// File name of the cache; the save/delete path and the load path both combine it with
        /// Application.persistentDataPath, so they always point at the same file.
        /// </summary>
        private const string UserCache = ".userdata";
        /// <summary>
        /// Written first and compared exactly on load; any other leading string makes the loader
        /// skip the file, so a change to the field layout needs a new value here.
        /// </summary>
        private const string Version = "1.0";

        #region Event

        [EventCallback(ApplicationCommand.UserSignOut)]
        private void OnSignOut()
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.SignOutComplete);
            UserData = null;
        }

        #endregion

        #region Callback

        protected override void OnUserStateChanged(PrivateUserData user)
        {
            base.OnUserStateChanged(user);

            // FileMode.Create truncates an existing cache, so each save replaces the whole record.
            var file = Path.Combine(Application.persistentDataPath, UserCache);
            if (user != null)
            {
                try
                {
                    // Save
                    using (var bin = new BinaryWriter(File.Open(file, FileMode.Create, FileAccess.Write)))
                    {
                        bin.Write(Version);
                        // ToBinary keeps the DateTime kind along with the ticks, and
                        // DateTime.FromBinary in the loader restores both.
                        bin.Write(user.expiration.ToBinary());
                        // The write order of token, uuid, name and email must match the read order
                        // in OnApplicationStateChanged; reordering either side breaks every
                        // existing cache.
                        bin.Write(user.token);
                        bin.Write(user.uuid);
                        bin.Write(user.name);
                        bin.Write(user.email);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing, including a null string field, ends here and is
                    // only logged.
                    Debug.LogException(ex);
                }
            }
            else if (File.Exists(file))
            {
                try
                {
                    // Delete
                    File.Delete(file);
                }
                catch (IOException ex)
                {
                    // Only IOException is handled on delete; other exception types propagate to
                    // the caller.
                    Debug.LogException(ex);
                }
            }
        }

        protected override void OnApplicationStateChanged(ApplicationState state)
        {
            base.OnApplicationStateChanged(state);

            switch (state)
            {
                case ApplicationState.Loaded:
                    var file = Path.Combine(Application.persistentDataPath, UserCache);
                    if (File.Exists(file))
                    {
                        try
                        {
                            // Load
                            using (var bin = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                            {
                                var version = bin.ReadString();
                                if (version != Version)
                                {
                                    Debug.LogError("Version incompatible");
                                    // This break leaves the switch; the using block still disposes
                                    // the reader, and UserData is left unchanged.
                                    break;
                                }

                                var expiration = DateTime.FromBinary(bin.ReadInt64());
                                // CompareTo is negative when the stored expiration is earlier than
                                // now; an expiration of yesterday is rejected and one of tomorrow
                                // is accepted.
                                if (expiration.CompareTo(DateTime.Now) < 0)
                                {
                                    Debug.LogError("Token expired");
                                    break;
                                }

                                // Object initializer members are evaluated in textual order, so
                                // the reads happen as token, uuid, name, email, matching the
                                // writes.
                                UserData = new PrivateUserData
                                {
                                    expiration = expiration,
                                    token = bin.ReadString(),
                                    uuid = bin.ReadInt32(),
                                    name = bin.ReadString(),
                                    email = bin.ReadString()
                                };
                            }
                        }
                        catch (Exception ex)
                        {
                            // A truncated or corrupt file, for example one that ends before email,
                            // lands here; UserData is not set.
                            Debug.LogException(ex);
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
