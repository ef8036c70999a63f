namespace IxvaLin.Core
{
    using System.Collections;
    using UnityEngine;

	public class TextureTask : Task
	{
        public Texture2D Texture { get; protected set; }

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.TextureTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public TextureTask(string url) : base(url) { }

	    protected override void OnComplete()
	    {
	        // Read before base.OnComplete so completion listeners see the texture, and before
	        // auto-dispose releases the request.
	        Texture = www.texture;
	        base.OnComplete();
	    }

        public static TextureTask operator ++(TextureTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
