// A stand-in for the game engine's API: one call that puts the stand-in's own static state of the math, asset,
// audio, lighting and physics types back to the engine's start values (not an engine type; EngineHost.Reset uses it).
namespace UnityEngine
{
	internal static class LeafState
	{
		internal static void Reset()
		{
			Random.ResetState();
			Shader.ResetState();
			RenderSettings.ResetState();
			AudioSettings.ResetState();
			AudioListener.volume = 1f;
			Physics.ResetState();
			Physics2D.ResetState();
		}
	}
}
