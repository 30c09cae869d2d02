namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Holds one value under the name Name, for projections in LINQ queries.
    /// </summary>
    public class n<T>
    {
        public n(T name)
        {
            Name = name;
        }

        public T Name { get; private set; }
    }
}
