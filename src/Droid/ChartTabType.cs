/*
 * Identifies chart tabs: offline music, iTunes and Billboard charts.
 */
namespace Music.Droid
{
    public enum ChartTabType
    {
        OfflineMusic, Itunes, Billboard
    }
}
