/*
 * Defines three Plinko risk levels: low, medium and high.
 */
namespace LethalCasinoExtended.Games
{
    public enum PlinkoRisk
    {
        Low,
        Medium,
        High
    }
}
