/*
 * Declares an internal class with only an empty constructor and no state.
 */
namespace DraveZa_Library
{
    internal class DingoConnection
    {
        public DingoConnection()
        {
        }
    }
}
