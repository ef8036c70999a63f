namespace IxvaLin.Core
{
    using System.Collections;

	public class BufferTask : Task
	{
        public byte[] Buffer { get; protected set; }

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.BufferTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public BufferTask(string url) : base(url) { }

	    /// <summary>
	    /// Read before base.OnComplete so completion listeners see the bytes, and before
	    /// auto-dispose releases the request.
	    /// </summary>
	    protected override void OnComplete()
	    {
	        Buffer = www.bytes;
	        base.OnComplete();
	    }

        public static BufferTask operator ++(BufferTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
