// Stand-in for Unity: ParticleSystem as a holder of its play state and main-module values (no particles are simulated).
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Loop = true, m_PlayOnAwake = true;
		[SerializeField] MinMaxGradient m_StartColor = Color.white;
		[NonSerialized] bool playing;
		[NonSerialized] double startedAt;

		public MainModule main => new MainModule(this);

		// Playing from Play until Stop, or until one cycle of the scaled game clock has run when not looping.
		public bool isPlaying
		{
			get
			{
				if (playing && !m_Loop && Time.timeAsDouble - startedAt >= m_Duration) playing = false;
				return playing;
			}
		}

		public void Play(bool withChildren = true)
		{
			foreach (var ps in Family(withChildren)) if (!ps.isPlaying) { ps.playing = true; ps.startedAt = Time.timeAsDouble; }
		}
		public void Stop(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.playing = false; }

		ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

		void OnEnable() { if (m_PlayOnAwake) Play(false); }
		void OnDisable() { Stop(false); }

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}
}
