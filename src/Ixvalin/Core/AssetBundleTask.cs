namespace IxvaLin.Core
{
    using System.Collections;
    using UnityEngine;

	public class AssetBundleTask : Task
	{
        public AssetBundle AssetBundle { get; protected set; }

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.AssetBundleTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public AssetBundleTask(string url) : base(url) { }

	    protected override void OnComplete()
	    {
	        // Read before base.OnComplete so completion listeners see the bundle, and before
	        // auto-dispose releases the request.
	        AssetBundle = www.assetBundle;
	        base.OnComplete();
	    }

        public static AssetBundleTask operator ++(AssetBundleTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
