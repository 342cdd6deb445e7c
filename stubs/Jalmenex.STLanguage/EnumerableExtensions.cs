// Stand-in for the ST language library: the eager ForEach over any sequence.
namespace Jalmenex.STLanguage;

public static class EnumerableExtensions
{
    /// <summary>Runs <paramref name="action"/> on each element in order, at once.</summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source.ToList())
        {
            action(item);
        }
    }
}
