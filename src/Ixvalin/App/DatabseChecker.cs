/*
 * Check module that reads the saved resource list XML through WWW and logs, for each listed
 * resource, whether its file exists under the download directory. A missing file whose path
 * contains .xml is logged as a warning; any other missing file is logged as an error. If the XML
 * fails to parse, the error is logged and the check runs over ResourceList.Instance instead. The
 * module yields Success in every case.
 */
using IxvaLin.Core;
using IxvaLin.Core.Config;
using IxvaLin.Core.Data;
using IxvaLin.Core.Module;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Vuforia;

namespace IxvaLin.App
{
    public class DatabseChecker : MonoModule<DatabseChecker>
    {
        protected override IEnumerator OnExecute()
        {
            // ResourceFileName is an absolute path, so the list is read where DataUpdater writes it;
            // the files are checked in DownLoadDirectory, where they are downloaded to.
            using (WWW www = new WWW(Path.Combine(Configuration.Default.App.DownLoadDirectory, Configuration.Default.App.ResourceFileName)))
            {
                // Polls the WWW request once per frame until it reports that it is done.
                while (!www.isDone)
                {
                    yield return null;
                }

                StringReader stringReader = new StringReader(www.text);

                // The local starts as the in-memory list, so a parse failure still leaves a list
                // to check.
                ResourceList resourceList = ResourceList.Instance;

                XmlSerializer xs = new XmlSerializer(typeof(ResourceList));

                try
                {
                    // On success the parsed list is used only for this check;
                    // ResourceList.Instance itself is not replaced.
                    resourceList = (ResourceList)(xs.Deserialize(XmlReader.Create(stringReader)));
                }
                catch (System.Exception error)
                {
                    Debug.LogErrorFormat("{0} contains error content", Configuration.Default.App.ResourceFileName);
                    Debug.LogException(error);
                }

                IEnumerator<Resource> enumerator = resourceList.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    Resource resource = enumerator.Current;
                    if (File.Exists(Path.Combine(Configuration.Default.App.DownLoadDirectory, resource.path)))
                    {
                        Debug.LogFormat("{0} exists", resource.path);
                    }
                    else
                    {
                        // Contains matches .xml anywhere in the path, so both set.xml and
                        // set.xml.bak count as xml entries.
                        if (resource.path.Contains(".xml"))
                        {
                            Debug.LogWarningFormat("{0} has deleted", resource.path);
                        }
                        else
                        {
                            Debug.LogErrorFormat("resource file {0} not found", resource.path);
                        }
                    }
                }
            }

            yield return ModuleState.Success;
        }
    }
}
