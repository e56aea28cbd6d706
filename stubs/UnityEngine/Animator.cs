// A stand-in for the game engine's API (UnityEngine.Animator): no clips are sampled. Play/PlayInFixedTime
// record the state now playing; GetCurrentAnimatorStateInfo reports it.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_name;

		public bool IsName(string name) => m_name != null && (name == m_name || name == "Base Layer." + m_name);
	}

	public class Animator : Behaviour
	{
		string m_state;

		public float speed = 1f;

		public void Play(string stateName) { m_state = stateName; }

		public void PlayInFixedTime(string stateName) { m_state = stateName; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_name = m_state };
	}
}
