/*
 * Downloads a URL into a file and skips files that already exist. OnStart cancels when the file is
 * present, and OnComplete writes the bytes before it reports completion.
 */
namespace IxvaLin.Core
{
    using System;
    using System.Collections;
    using System.IO;

	public class FileTask : Task
	{
        protected string file;

		/// <summary>
        /// Initializes a new instance of the <see cref="IxvaLin.Core.FileTask"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="file">File.</param>
		public FileTask(string url, string file) : base(url)
		{
            this.file = file;
		}

        protected virtual bool CanWrite
        {
            get
            {
                return !File.Exists(file);
            }
        }

        protected override void OnStart()
		{
            base.OnStart();

            // base.OnStart has already opened the request and raised OnTaskStarted, so an existing
            // file ends the task as Cancelled.
            if (!CanWrite)
            {
                OnStop();
            }
        }

        protected override void OnComplete()
	    {
            try
            {
                // The file is written first so OnTaskComplete listeners find it on disk; a failed
                // write ends the task in Error through OnException instead.
                File.WriteAllBytes(file, www.bytes);
                base.OnComplete();
            }
            catch (Exception e)
            {
                OnException(e);
            }
	    }

        public static FileTask operator ++(FileTask task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }
    }
}
