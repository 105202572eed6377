/*
 * Lists the three map-matching algorithm variants as enum values for selection.
 */
namespace Zalnetec.MapMatching.Algorithm
{
    public enum MapMatchingAlgorithms { Quddus, Marchal, MarchalImproved }
}
