/*
 * Brings one local resource in line with its remote entry. OnStart compares the remote entry with
 * the local record found by key, and it stops early when no download is needed. Otherwise the
 * download runs, and OnComplete replaces the old file and list entry with the new ones.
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
		public class UpdateResourceTask : Task
		{
				protected Resource resource;	
				protected Resource history;

				public UpdateResourceTask (Resource resource) : base(resource.GetUrl ())
				{
						this.resource = resource;
				}

				#region implemented abstract members of Task

				protected override void OnStart ()
				{						
						try {
								history = SingleInstance<ResourceManager>.Instance.Find (resource.key);
						} catch (Exception e) {
								OnException (e);
								return;
						}
						// A required resource downloads unless its recorded copy exists with the
						// same hash. An optional one downloads only when a recorded copy exists on
						// disk and its hash differs. So an optional resource with no history is
						// skipped, and one with an old local file under hash a and a remote hash b
						// is refreshed.
						if (history == null) {
								if (!resource.required) {
										OnStop ();
										return;
								}
						} else if (resource.required) {
								if (history.hash == resource.hash && history.Exists ()) {
										OnStop ();
										return;
								}
						} else if (!history.Exists () || history.hash == resource.hash) {
								OnStop ();
								return;
						}
						base.OnStart ();
				}

				protected override void OnComplete ()
				{						
						try {
								if (history != null && history.Exists ()) {
										File.Delete (history.GetPath ());
								}
								File.WriteAllBytes (resource.CreatePath (), www.bytes);
								// The local list now records the downloaded version.
								ResourceList.Instance.Remove (history);
								ResourceList.Instance.Add (resource);
						} catch (Exception e) {
								OnException (e);
								return;
						}
						base.OnComplete ();
				}

				#endregion

				#region operator

				public static UpdateResourceTask operator ++(UpdateResourceTask task)
				{
						((System.Collections.IEnumerator)task).MoveNext ();
						return task;
				}

				#endregion
		}
}
