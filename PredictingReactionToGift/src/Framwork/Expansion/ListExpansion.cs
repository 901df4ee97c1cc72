namespace Framwork.Expansion
{
    /// <summary>
    /// Random picks from a list, using the shared Mathf random. An empty list throws.
    /// </summary>
    public static class ListExpansion
    {
        public static T GetRandomOne<T>(this List<T> list)
        {
            return list[Mathf.RandomRange(0, list.Count)];
        }

        public static T GetRandomOneAndRemove<T>(this List<T> list)
        {
            int index = Mathf.RandomRange(0, list.Count);
            T value = list[index];
            list.RemoveAt(index);
            return value;
        }
    }
}
