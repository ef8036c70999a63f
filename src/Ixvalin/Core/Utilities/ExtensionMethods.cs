/*
 * Extension helpers grouped by region. The resource helpers build local paths and server URLs from
 * Configuration.Default, and they compare a resource against the entry ResourceManager holds under
 * the same key. The others test Vuforia tracking status, write XML without namespace declarations,
 * parse a "(x, y, z)" string into a Vector3, and tween a Transform over time as coroutines.
 * Execute drains an enumerator in a single call.
 */
namespace IxvaLin.Core.Utilities
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.IO;
    using UnityEngine;
    using System.Xml.Serialization;
    using IxvaLin.Core.Data;
    using IxvaLin.Core.Config;

    /// <summary>
    /// Extension methods.
    /// </summary>
    public static class ExtensionMethods
    {
        #region Resource

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static string GetPath(this Resource resource)
        {
            return Configuration.Default.Path.ToAbsolute(resource.path);
        }
        
        /// <summary>
        /// Creates the path for resource.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static string CreatePath(this Resource resource)
        {
            var resourcePath = Configuration.Default.Path.ToAbsolute(resource.path);
            // GetDirectoryName returns null for a root path, hence the null check.
            var basePath = Path.GetDirectoryName(resourcePath);

            if (basePath != null && !Directory.Exists(basePath))
            {
                // CreateDirectory also creates any missing parent folders; the file itself is not
                // created.
                Directory.CreateDirectory(basePath);
            }

            return resourcePath;
        }
        
        /// <summary>
        /// Gets the WWW access path.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static string GetWWWPath(this Resource resource)
        {
            return "file:///" + resource.GetPath();
        }
        
        /// <summary>
        /// Gets the URL of resource.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static string GetUrl(this Resource resource)
        {
            // The universal flag picks the server base, which is joined to the path with no
            // separator, so one of the two must carry the slash. EscapeUriString then escapes
            // characters such as spaces, e.g. "a b.png" becomes "a%20b.png".
            return Uri.EscapeUriString((resource.universal ? Configuration.Default.Server.UniversalUrl : Configuration.Default.Server.DataUrl) + resource.path);
        }

        /// <summary>
        /// Compares the hash of local resource.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static bool CompareLocal(this Resource resource)
        {
            // The result depends on the case. With no local entry it is the resource's required
            // flag. A required resource gives true when the hash differs or the local file is
            // missing. An optional resource gives true only when its file already exists and the
            // hash differs.
            var local = Core.SingleInstance<ResourceManager>.Instance.Find(resource.key);
            
            if (local == null)
            {
                return resource.required;
            }

            if (resource.required)
            {
                return local.hash != resource.hash || !local.Exists();
            }
            
            // An optional resource whose file is absent stays false even when the hash differs.
            return File.Exists(local.GetPath()) && local.hash != resource.hash;
        }
        
        /// <summary>
        /// Checks if resource exists locally.
        /// </summary>
        /// <param name="resource">Resource.</param>
        public static bool Exists(this Resource resource)
        {
            return File.Exists(resource.GetPath());
        }

        #endregion

        #region Vuforia

        /// <summary>
        /// Determines whether this instance is target found status.
        /// </summary>
        /// <param name="status">Status.</param>
        public static bool IsTargetFound(this Vuforia.TrackableBehaviour.Status status)
        {
            // Only these three statuses count as found; every other status gives false.
            return status == Vuforia.TrackableBehaviour.Status.DETECTED || status == Vuforia.TrackableBehaviour.Status.EXTENDED_TRACKED || status == Vuforia.TrackableBehaviour.Status.TRACKED;
        }

        #endregion

        #region Xml Serializer
        
        /// <summary>
        /// Serialize data into the specified writer.
        /// </summary>
        /// <param name="serializable">Serializable.</param>
        /// <param name="writer">Writer.</param>
        public static void Serialize(this IXmlSerializable serializable, StreamWriter writer)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from writing the
            // xsi and xsd declarations on the root element.
            namespaces.Add(string.Empty, string.Empty);
            // Uses the runtime type, so members of derived classes are written.
            var serializer = new XmlSerializer(serializable.GetType());
            
            // The writer is neither flushed nor closed here; the caller owns it.
            serializer.Serialize(writer, serializable, namespaces);
        }
        
        #endregion

        #region Convert

        /// <summary>
        /// Convert the input string into Vector3 of the format: "(float, float, float)".
        /// </summary>
        /// <param name="input">Input.</param>
        public static Vector3 ConvertToVector3(this string input)
        {
            // Accepts three signed decimals in parentheses, e.g. "(1, -2.5, .5)". Spaces may only
            // follow the commas, and exponents or a trailing dot such as "1." are rejected.
            if (!Regex.IsMatch(input, @"^\([-+]?[0-9]*\.?[0-9]+\b,\s*[-+]?[0-9]*\.?[0-9]+\b,\s*[-+]?[0-9]*\.?[0-9]+\b\)$"))
            {
                throw new ArgumentException("Vector3 value expression invalid: " + input, "input");
            }

            // Trim strips only the outer parentheses, and the pattern guarantees exactly three
            // parts.
            var values = input.Trim( new char[] { '(', ')' } ).Split( new char[] { ','}, StringSplitOptions.RemoveEmptyEntries );
            // Invariant culture keeps '.' as the decimal separator whatever the device locale.
            var x = Convert.ToSingle( values[0].Trim(), CultureInfo.InvariantCulture );
            var y = Convert.ToSingle( values[1].Trim(), CultureInfo.InvariantCulture );
            var z = Convert.ToSingle( values[2].Trim(), CultureInfo.InvariantCulture );

            // So "(1, -2.5, .5)" yields (1, -2.5, 0.5).
            return new Vector3( x, y, z );
        }

        #endregion

        #region Transform

        /// <summary>
        /// A coroutine that moves the world position to the target over time seconds, starting from
        /// the position at its first step rather than at the call. tick gains Time.deltaTime / time
        /// each frame: time 0.5 at 60 fps adds about 0.033, so the move takes about 30 frames. Lerp
        /// clamps tick above 1.
        /// </summary>
        internal static IEnumerator LerpToPosition(this Transform target, Vector3 position, float time)
        {
            var from = target.position;
            var tick = 0f;

            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.position = Vector3.Lerp(from, position, tick);

                yield return null;
            }

            target.position = position;
        }
        
        /// <summary>
        /// Same stepping as LerpToPosition, in the parent's space.
        /// </summary>
        internal static IEnumerator LerpToLocalPosition(this Transform target, Vector3 localPosition, float time)
        {
            var from = target.localPosition;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.localPosition = Vector3.Lerp(from, localPosition, tick);
                
                yield return null;
            }
            
            target.localPosition = localPosition;
        }

        /// <summary>
        /// Same stepping, applied to localScale.
        /// </summary>
        internal static IEnumerator LerpToLocalScale(this Transform target, Vector3 localScale, float time)
        {
            var from = target.localScale;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.localScale = Vector3.Lerp(from, localScale, tick);
                
                yield return null;
            }
            
            target.localScale = localScale;
        }
        
        /// <summary>
        /// Same stepping with Quaternion.Slerp, which also clamps tick, on the world rotation.
        /// </summary>
        internal static IEnumerator LerpToRotation(this Transform target, Quaternion rotation, float time)
        {
            var from = target.rotation;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.rotation = Quaternion.Slerp(from, rotation, tick);
                
                yield return null;
            }
            
            target.rotation = rotation;
        }
        
        /// <summary>
        /// Local-rotation version of LerpToRotation.
        /// </summary>
        internal static IEnumerator LerpToLocalRotation(this Transform target, Quaternion localRotation, float time)
        {
            var from = target.localRotation;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.localRotation = Quaternion.Slerp(from, localRotation, tick);
                
                yield return null;
            }
            
            target.localRotation = localRotation;
        }
        
        /// <summary>
        /// Moves position, scale and rotation together from one shared tick. Scale is always
        /// localScale, since a Transform has no settable world scale. After the loop, one more
        /// frame is yielded before all three are set to their targets.
        /// </summary>
        internal static IEnumerator LerpToTransform(this Transform target, Vector3 position, Quaternion rotation, Vector3 localScale, float time)
        {
            var fromPos = target.position;
            var fromRotation = target.rotation;
            var fromLocalScale = target.localScale;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.position = Vector3.Lerp(fromPos, position, tick);
                target.localScale = Vector3.Lerp(fromLocalScale, localScale, tick);
                target.rotation = Quaternion.Slerp(fromRotation, rotation, tick);
                
                yield return null;
            }
            
            yield return null;
            
            target.position = position;
            target.localScale = localScale;
            target.rotation = rotation;
        }

        /// <summary>
        /// Position and rotation only; as above, one extra frame passes before the final values are
        /// set.
        /// </summary>
        internal static IEnumerator LerpToTransform(this Transform target, Vector3 position, Quaternion rotation, float time)
        {
            var fromPos = target.position;
            var fromRotation = target.rotation;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.position = Vector3.Lerp(fromPos, position, tick);
                target.rotation = Quaternion.Slerp(fromRotation, rotation, tick);
                
                yield return null;
            }
            
            yield return null;

            target.position = position;
            target.rotation = rotation;
        }

        /// <summary>
        /// Local-space version of the three-part tween, with the same extra frame at the end.
        /// </summary>
        internal static IEnumerator LerpToLocalTransform(this Transform target, Vector3 localPosition, Quaternion localRotation, Vector3 localScale, float time)
        {
            var fromPos = target.localPosition;
            var fromRotation = target.localRotation;
            var fromLocalScale = target.localScale;
            var tick = 0f;
            
            while (tick <= 1)
            {
                tick += Time.deltaTime / time;
                target.localPosition = Vector3.Lerp(fromPos, localPosition, tick);
                target.localScale = Vector3.Lerp(fromLocalScale, localScale, tick);
                target.localRotation = Quaternion.Slerp(fromRotation, localRotation, tick);
                
                yield return null;
            }
            
            yield return null;
            
            target.localPosition = localPosition;
            target.localScale = localScale;
            target.localRotation = localRotation;
        }
        
        #endregion

        #region Misc

        /// <summary>
        /// Steps the enumerator to its end within this call and ignores what it yields, so no
        /// frames pass between steps. An enumerator that never ends keeps this call from returning.
        /// </summary>
        internal static void Execute(this IEnumerator enumerator)
        {
            while (enumerator.MoveNext()) { }
        }

        #endregion
    }
}
