// Stand-in for Unity UI: Button, Toggle, Slider, Scrollbar and Dropdown (values kept, change events raised).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick ??= new ButtonClickedEvent(); } set { m_OnClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	/// <summary>
	/// This stub has no toggle group and no checkmark graphic, so setting isOn only stores the
	/// value and raises onValueChanged, while Unity's Toggle also updates its group and graphic.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged ??= new ToggleEvent(); } set { m_OnValueChanged = value; } }

		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(m_IsOn); }
		}

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	/// <summary>
	/// This stub has no direction setting and is always horizontal, left to right. It keeps
	/// fillRect and handleRect but never moves them when the value changes, while Unity's Slider
	/// updates both.
	/// </summary>
	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_FillRect;
		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged ??= new SliderEvent(); } set { m_OnValueChanged = value; } }

		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }

		// Clamped to [minValue, maxValue] (rounded with wholeNumbers); listeners hear only real changes.
		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}

		// A horizontal slider on automatic navigation keeps left and right for its value.
		public override Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft(); }
		public override Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight(); }

		float step { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

		// Left and right move the value by a step; up and down navigate.
		public override void OnMove(AxisEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
			if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) Set(value - step, true);
			else if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) Set(value + step, true);
			else base.OnMove(eventData);
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		public ScrollEvent onValueChanged { get { return m_OnValueChanged ??= new ScrollEvent(); } set { m_OnValueChanged = value; } }

		public float value
		{
			get { return m_Value; }
			set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; onValueChanged.Invoke(v); }
		}
	}

	/// <summary>
	/// This stub has no pointer-click, submit or cancel handling, so it never opens a list, unlike
	/// Unity's Dropdown, and value changes only when set from code.
	/// </summary>
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			[SerializeField] Sprite m_Image;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] Text m_CaptionText;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; } }
		public List<OptionData> options { get { return m_Options ??= new List<OptionData>(); } set { m_Options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged ??= new DropdownEvent(); } set { m_OnValueChanged = value; } }

		// As in Unity: ignored when unchanged or with no options; clamped to the option range.
		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText == null) return;
			m_CaptionText.text = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
		}

		public void AddOptions(List<OptionData> newOptions) { options.AddRange(newOptions); RefreshShownValue(); }
		public void AddOptions(List<string> newOptions) { foreach (var s in newOptions) options.Add(new OptionData(s)); RefreshShownValue(); }
		public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
	}
}
