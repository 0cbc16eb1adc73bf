/*
 * Holds the game version as a mutable string, empty until something assigns it.
 */
namespace Zero.TelnoLio.Game
{
    public static class GameDefine
    {
        public static string GAME_VERSION = "";
    }
}
