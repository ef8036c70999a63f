/*
 * An empty view marked obsolete with error set, so any use of it fails to compile.
 */
using System;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteUpdaterViewModel))]
    [Obsolete("RemoteUpdater is deprecated", true)]
    public sealed class RemoteUpdater : UIView<RemoteUpdaterViewModel>
    {
        
    }
}
