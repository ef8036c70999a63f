namespace IxvaLin.Core
{
    using System.Collections;

	public class TextTask : Task
	{
        public string Text { get; protected set; }

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.TextTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		public TextTask(string url) : base(url) { }

	    protected override void OnComplete()
	    {
	        // Read before base.OnComplete so completion listeners see the text, and before
	        // auto-dispose releases the request.
	        Text = www.text;
	        base.OnComplete();
	    }

        public static TextTask operator ++(TextTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
