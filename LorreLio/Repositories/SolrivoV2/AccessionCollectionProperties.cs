/*
 * Plain data holder with three settable text properties: aspect, slope and description.
 */
namespace LorreLio.Repositories.SolrivoV2
{
    public class AccessionCollectionProperties
    {
        public string Aspect { get; set; }

        public string Slope { get; set; }

        public string Description { get; set; }
    }
}
