namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Holds one value under the name Name, for projections in LINQ queries.
    /// </summary>
    public class Named<T>
    {
        public Named(T name)
        {
            Name = name;
        }

        public T Name { get; private set; }
    }
}
