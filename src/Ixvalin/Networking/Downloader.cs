/*
 * Declares an obsolete delegate type that takes a Downloader and returns nothing; the plain
 * attribute only warns.
 */
using System;
using UnityEngine;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.DataBinding;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.IO;
using Ixvalin.Networking;

namespace Ixvalin.Networking
{
	[Obsolete]
	public delegate void DownloaderDelegate(Downloader downloader);
}
