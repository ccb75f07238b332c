// Stand-in for Unity UI: EventSystem (current, selection) and the event data classes.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		[SerializeField] GameObject m_FirstSelected;
		/// <summary>
		/// Only stored here; in Unity the input module reads it to decide whether to send move,
		/// submit and cancel events.
		/// </summary>
		[SerializeField] bool m_sendNavigationEvents = true;
		[System.NonSerialized] GameObject m_CurrentSelected;
		[System.NonSerialized] bool m_SelectionGuard;

		// The first enabled EventSystem is current, as in Unity.
		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
			set { if (systems.Remove(value)) systems.Insert(0, value); }
		}

		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
		public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
		public bool alreadySelecting { get { return m_SelectionGuard; } }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			if (selected != m_CurrentSelected)
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			m_SelectionGuard = false;
		}

		// No pointer raycasting runs headless, so no pointer is ever over an object.
		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
		public bool IsPointerOverGameObject(int pointerId) { return false; }

		protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

		// Stands in for the input module's activation, which selects the first selected object.
		protected override void Start()
		{
			base.Start();
			if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
		}
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual void Reset() { m_Used = false; }
		public virtual void Use() { m_Used = true; }
		public virtual bool used { get { return m_Used; } }
	}

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public GameObject selectedObject
		{
			get { return m_EventSystem.currentSelectedGameObject; }
			set { m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; }
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Camera pressEventCamera { get; set; }
		public InputButton button { get; set; }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
