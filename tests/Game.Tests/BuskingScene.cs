using System;
using System.Collections.Generic;
using System.Linq;
using com.galrarex;
using SonicBloom.Koreo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// What a busking scene holds on top of a dance scene (J15, J18): the canvas the targets sit on, the busking bar with
// its three medals, the scrub widget, and for the record tool the grid of hit zones and a labelled start button; the
// routine is the studio's busking one. A finger on a target: no raycaster runs headless, so a touch reaches the
// target as the pointer event the event system would send to the object under it.
class BuskingScene : IDisposable
{
	public DanceScene scene;
	public Canvas canvas;
	public BuskingBar bar;
	readonly HashSet<RhythmTarget> seen = new HashSet<RhythmTarget>();

	public static RoutineConfig Routine { get { return GameData.Get.GetLocationConfig(LocationId.STUDIO).routines[2]; } }

	public static BuskingScene Build<T>() where T : Dance
	{
		var b = new BuskingScene();
		Action<DanceScene> scene = s => {
			b.canvas = Bench(s);
			s.dance.targetCanvas = b.canvas;
			var hud = s.hud.transform;
			b.bar = Node("BuskingBar", hud).AddComponent<BuskingBar>();
			b.bar.scoreField = Node("Score", b.bar.transform).AddComponent<Text>();
			b.bar.progressSlider = Node("Progress", b.bar.transform).AddComponent<Slider>();
			b.bar.progressSlider.handleRect = Node("Handle", b.bar.progressSlider.transform).GetComponent<RectTransform>();
			b.bar.medals = new List<MedalDisplayItem>();
			for (int i = 0; i < 3; i++)
			{
				var medal = Node("Medal" + i, b.bar.transform).AddComponent<MedalDisplayItem>();
				medal.progressDisplay = Node("Progress", medal.transform).AddComponent<Image>();
				medal.medalContainer = Node("Container", medal.transform);
				medal.medalImage = Node("Image", medal.medalContainer.transform).AddComponent<Image>();
				b.bar.medals.Add(medal);
			}
			var scrub = Node("ScrubTrackWidget", hud).AddComponent<ScrubTrackWidget>();
			scrub.container = Node("Container", scrub.transform);
			scrub.sampleTime = Node("SampleTime", scrub.transform).AddComponent<Text>();
			scrub.Next30 = Node("Next30", scrub.transform).AddComponent<Button>();
			scrub.Next15 = Node("Next15", scrub.transform).AddComponent<Button>();
			scrub.Prev30 = Node("Prev30", scrub.transform).AddComponent<Button>();
			scrub.Prev15 = Node("Prev15", scrub.transform).AddComponent<Button>();
			if (s.dance is RecordDance record)
			{
				var grid = Node("FullScreenGrid", hud).AddComponent<FullScreenGrid>();
				grid.x = TouchTargetPayload.GRID_COLUMNS;
				grid.y = TouchTargetPayload.GRID_ROWS;
				grid.prefab = Node("Cell", grid.transform);
				grid.prefab.AddComponent<RecordPositionButton>();
				var tester = Node("ControlTestUI", hud);
				tester.SetActive(false);
				tester.AddComponent<ControlTestUI>();
				record.startButton = Node("StartButton", s.dance.transform).AddComponent<Button>();
				Node("Label", record.startButton.transform).AddComponent<Text>();
			}
		};
		// The record tool is a scene of its own that starts itself; a busking dance comes through the flow.
		b.scene = typeof(RecordDance).IsAssignableFrom(typeof(T)) ? DanceScene.Open<T>(DanceMode.RHYTHM, scene) : DanceScene.Build<T>(DanceMode.RHYTHM, scene);
		return b;
	}

	// A canvas of its own, as a bench for targets made straight from the factory.
	public static Canvas Bench(DanceScene s = null)
	{
		var go = new GameObject("TargetCanvas");
		go.AddComponent<RectTransform>();
		if (s != null) s.roots.Add(go);
		return go.AddComponent<Canvas>();
	}

	// The next target of type T on the canvas that was not handed out before.
	public T Next<T>(float maxSeconds) where T : RhythmTarget
	{
		T found = null;
		DanceScene.RunUntil(() => (found = canvas.GetComponentsInChildren<T>().FirstOrDefault(t => !seen.Contains(t))) != null, maxSeconds);
		if (found) seen.Add(found);
		Engine.Step();
		return found;
	}

	public string[] Popups() { return canvas.GetComponentsInChildren<StatusTextPopup>().Select(p => p.textObj.text).ToArray(); }

	public static void RunTo(float time)
	{
		while (Time.time < time - Engine.FrameTime / 2) Engine.Step();
	}

	static PointerEventData Pointer(Vector2 delta = default(Vector2))
	{
		return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, delta = delta };
	}

	public static void Tap(TapTargetUI t)
	{
		ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.pointerUpHandler);
		ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.pointerClickHandler);
	}

	public static void Down(TapTargetUI t) { ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.pointerDownHandler); }

	public static void Up(TapTargetUI t) { ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.pointerUpHandler); }

	// A finger put on the target and swept one way.
	public static void Flick(DragTargetUI t, Vector2 direction)
	{
		ExecuteEvents.Execute(t.gameObject, Pointer(), ExecuteEvents.beginDragHandler);
		ExecuteEvents.Execute(t.gameObject, Pointer(direction * 40f), ExecuteEvents.endDragHandler);
	}

	// A finger put on a pinch handle and moved onto a point.
	public static void DragTo(DragLinearTargetUI d, Vector3 point)
	{
		ExecuteEvents.Execute(d.gameObject, Pointer(), ExecuteEvents.beginDragHandler);
		var p = Pointer();
		p.position = point;
		ExecuteEvents.Execute(d.gameObject, p, ExecuteEvents.dragHandler);
		ExecuteEvents.Execute(d.gameObject, p, ExecuteEvents.endDragHandler);
	}

	public static KoreographyEvent Event(TouchTargetPayload.TargetType type, int beats = 0)
	{
		return new KoreographyEvent { Payload = new TouchTargetPayload { TargetTypeVal = type, ColVal = 8, RowVal = 4, DurationVal = beats } };
	}

	public void Dispose() { scene.Dispose(); }

	static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		return go;
	}
}
