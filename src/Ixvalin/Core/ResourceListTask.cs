/*
 * Downloads a resource list as XML text and deserializes it into the ResourceList property. Empty
 * text or any parse failure is reported through OnException, and the base completion is then
 * skipped.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using IxvaLin.Core.Data;
using IxvaLin.Core.Utilities;

namespace IxvaLin.Core
{
		public class ResourceListTask : Task
		{
				public ResourceListTask (string url) : base(url)
				{
				}

				public ResourceList ResourceList { get; protected set; }

				protected override void OnComplete ()
				{
						if (string.IsNullOrEmpty (www.text)) {
								OnException (new Exception ("Resource list empty"));
								return;
						}
						using (var reader = new StringReader(www.text)) {
								try {
										var settings = new XmlReaderSettings ();
										// DTD processing is refused and no resolver is set, so the
										// XML cannot pull in external entities or documents.
										settings.ProhibitDtd = true;
										settings.XmlResolver = null;
										using (var xmlReader = XmlReader.Create (reader, settings)) {
												var deserializer = new XmlSerializer (typeof(ResourceList));
												ResourceList = deserializer.Deserialize (xmlReader) as ResourceList;
										}
								} catch (Exception e) {
										OnException (e);
										return;
								}
						}
						base.OnComplete ();
				}

				#region operator

				/// <summary>
				/// Advances the task by one step through its IEnumerator implementation and returns
				/// the same instance.
				/// </summary>
				public static ResourceListTask operator ++(ResourceListTask task)
				{
						((System.Collections.IEnumerator)task).MoveNext ();
						return task;
				}

				#endregion
		}
}
