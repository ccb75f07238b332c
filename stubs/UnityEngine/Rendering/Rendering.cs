// Stand-in for Unity: UnityEngine.Rendering names (the game imports the namespace; only this enum is declared).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
