namespace Ixvalin.WebApi {
    /// <summary>
    /// Two values sent together; serialized as {"first": ..., "second": ...}.
    /// </summary>
    public sealed class Pair<T1, T2> {
        public T1 first;
        public T2 second;

        public Pair(T1 first, T2 second) {
            this.first = first;
            this.second = second;
        }
    }
}
