/*
 * Holds a two-value sort order, ascending or descending.
 */
namespace Daldario.VIIS.Utils
{
    public static class Utils
    {
        public enum SortOrder
        {
            Ascending,
            Descending
        }
    }
}
