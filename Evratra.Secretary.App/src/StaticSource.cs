/*
 * Exposes one shared StaticSource instance through the static Source field.
 */
namespace Evratra.Secretary.App
{
    public class StaticSource
    {
        public static StaticSource Source = new StaticSource();

        public StaticSource()
        {
        }
    }
}
