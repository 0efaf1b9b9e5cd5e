// Stand-in for Unity (UnityEngine.Rendering enums), written for this project from its callers.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
