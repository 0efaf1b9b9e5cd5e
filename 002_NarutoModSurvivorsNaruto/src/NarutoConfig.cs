/*
 * Init is empty, so calling it sets up nothing.
 */
namespace NarutoMod.Survivors.Naruto
{
    public static class NarutoConfig
    {
        public static void Init()
        {
        }
    }
}
