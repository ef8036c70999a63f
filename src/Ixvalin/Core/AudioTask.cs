namespace IxvaLin.Core
{
    using System.Collections;
    using UnityEngine;

    public class AudioTask : Task
	{
        public AudioClip AudioClip { get; protected set; }

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.AudioTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public AudioTask(string url) : base(url) { }

	    protected override void OnComplete()
	    {
	        // Read before base.OnComplete so completion listeners see the clip, and before
	        // auto-dispose releases the request.
	        AudioClip = www.audioClip;
	        base.OnComplete();
	    }

        public static AudioTask operator ++(AudioTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
