// Stand-in for Unity UI: UnityEngine.EventSystems.UIBehaviour (lifecycle methods subclasses override).
namespace UnityEngine.EventSystems
{
	// The engine finds these by name and calls the most derived override once.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}
