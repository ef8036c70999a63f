/*
 * Loads one resource as an asset bundle, from its local copy when present or else from its remote
 * URL, and saves a downloaded copy to disk before completing.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using IxvaLin.Core.Data;
using IxvaLin.Core.Utilities;

namespace IxvaLin.Core
{
		public class AssetTask : AssetBundleTask
		{
				protected Resource resource;

				public AssetTask (Resource resource) : base(resource.Exists () ? resource.GetWWWPath () : resource.GetUrl ())
				{								
						this.resource = resource;
				}

				protected override void OnComplete ()
				{
						if (!resource.Exists ()) {
								try {										
										// A write failure goes to OnException, and the base
										// completion is then skipped.
										File.WriteAllBytes (resource.CreatePath (), www.bytes);
								} catch (Exception e) {
										OnException (e);
										return;
								}
						}
						base.OnComplete ();
				}

				#region operator

				public static AssetTask operator ++(AssetTask task)
				{
						((System.Collections.IEnumerator)task).MoveNext ();
						return task;
				}

				#endregion
		}
}
