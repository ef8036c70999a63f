/*
 * Defines a file task that always permits writing and can be stepped forward with ++.
 */
namespace IxvaLin.Core
{
    public class FileOverwriteTask : FileTask
    {
        public FileOverwriteTask(string url, string file)
            : base(url, file)
        {
        }

        protected override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Calls MoveNext once, ignoring its result, and returns the same instance.
        /// </summary>
        public static FileOverwriteTask operator ++(FileOverwriteTask task)
        {
            ((System.Collections.IEnumerator)task).MoveNext();
            return task;
        }
    }
}
