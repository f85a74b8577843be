/*
 * Returns increasing ids from one static counter, starting at 1.
 */
namespace GALMEZA.Counter
{
    public static class IdGenerator
    {
        private static long count = 0;
        public static long Id()
        {
            count++;
            return count;
        }
    }
}
