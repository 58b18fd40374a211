/*
 * Declares an empty attribute with no members that applies only to modules.
 */
namespace bralenor.LethalCasinoExtended.NetcodePatcher
{
    [System.AttributeUsage(System.AttributeTargets.Module)]
    class NetcodePatchedAssemblyAttribute : System.Attribute
    {
    }
}
