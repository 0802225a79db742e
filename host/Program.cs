// The host: the engine's part for the game's scripts. It builds the scenes, runs the frame loop and
// turns typed commands into a player's taps, clicks and drags, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CardLibrary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives the game's scripts from standard input: Main loads the first scene and reads commands,
/// Run dispatches each, and the helpers find objects among active roots and feed pointer events
/// straight into GameView.
/// </summary>
public static class Program
{
	/// <summary>
	/// Virtual seconds a command may run before the host reads the next one.
	/// </summary>
	const float Cap = 60f;

	/// <summary>
	/// Seeding UnityEngine.Random here, before any scene loads, fixes the order
	/// CardCollection.Shuffle produces, so the same seed replays the same shuffles.
	/// </summary>
	public static int Main(string[] args)
	{
		int seedArg = Array.IndexOf(args, "--seed");
		if (seedArg >= 0) {
			UnityEngine.Random.InitState(int.Parse(args[seedArg + 1]));
		}
		Scenes.Register();
		Application.LoadLevel("LoadingScene");
		// The loading scene runs until idle, at most Cap virtual seconds, before the first command
		// is read.
		Engine.RunUntilIdle(Cap);
		string line;
		// End of input leaves the loop as quit does, and both paths save PlayerPrefs.
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			if (words[0] == "quit") {
				break;
			}
			string error = Run(words);
			if (error != null) {
				Console.WriteLine("error: " + error);
			}
			// The engine runs after every command, failed ones included, so a command's effects
			// are done before the next line is read.
			Engine.RunUntilIdle(Cap);
		}
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>
	/// Returns null on success or a message that Main prints after error:; wait runs the engine for
	/// the given virtual seconds, e.g. wait 2.5.
	/// </summary>
	static string Run(string[] words)
	{
		float seconds;
		switch (words[0]) {
		case "show":
			Console.Write(Screen());
			return null;
		case "tap":
			return words.Length == 2 ? Tap(words[1]) : "usage: tap NAME";
		case "click":
			return words.Length == 2 ? Click(words[1]) : "usage: click CARD|NAME";
		case "drag":
			return words.Length == 3 ? Drag(words[1], words[2]) : "usage: drag CARD TARGET";
		case "key":
			if (words.Length != 2 || words[1] != "escape") {
				return "usage: key escape";
			}
			Engine.PressKey(KeyCode.Escape);
			return null;
		case "wait":
			if (words.Length != 2 || !float.TryParse(words[1], out seconds)) {
				return "usage: wait SECONDS";
			}
			Engine.RunFor(seconds);
			return null;
		}
		return "unknown command " + words[0];
	}

	/// <summary>
	/// Walks only roots that are active themselves, so the inactive Prefabs holders stay out; each
	/// such root is expanded into itself and its child transforms.
	/// </summary>
	static IEnumerable<GameObject> Visible()
	{
		return Engine.Objects.Where(go => go.transform.parent == null && go.activeSelf)
			.SelectMany(go => go.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
	}

	static string Tap(string name)
	{
		// When several visible buttons share a name, LastOrDefault picks the latest one in that
		// order; disabled or non-interactable buttons are skipped.
		Button button = Visible().Where(go => go.name == name).Select(go => go.GetComponent<Button>())
			.LastOrDefault(b => b != null && b.enabled && b.interactable);
		if (button == null) {
			return "no button " + name;
		}
		button.onClick.Invoke();
		return null;
	}

	static GameView View()
	{
		return Visible().Select(go => go.GetComponent<GameView>()).LastOrDefault(v => v != null);
	}

	static Rectangle Frame(Transform t)
	{
		Rect r = ((RectTransform)t).rect;
		Vector3 s = t.lossyScale, p = t.position;
		// World rectangle centred on the position and scaled by lossyScale: a 100x140 card at (10,
		// 20) with scale 0.5 gives X -15, Y -15, 50x70.
		return new Rectangle(p.x - r.width * s.x / 2, p.y - r.height * s.y / 2, r.width * s.x, r.height * s.y);
	}

	/// <summary>
	/// A screen point of the card or object that no later sibling covers.
	/// </summary>
	static Vector2? Point(string name)
	{
		Transform target = Find(name);
		if (target == null) {
			return null;
		}
		Rectangle frame = Frame(target);
		var above = target.parent == null ? new Rectangle[0] : target.parent.Cast<Transform>()
			.SkipWhile(t => t != target).Skip(1).Where(t => t.gameObject.activeSelf && t.GetComponent<CardController>() != null).Select(Frame).ToArray();
		// Steps right along the frame's horizontal midline, 2 units at a time from 2 past the left
		// edge; if a later card starts 30 in, the point at X+2 is returned, and a fully covered
		// card gives null.
		for (double x = frame.X + 2; x < frame.X + frame.Width; x += 2) {
			Vector2 p = new Vector2((float)x, (float)(frame.Y + frame.Height / 2));
			if (!above.Any(r => r.ContainsPoint(p))) {
				return p;
			}
		}
		return null;
	}

	/// <summary>
	/// A face-up card by its short name (the top one when two show the same), the deck's top
	/// card, or another object by name.
	/// </summary>
	static Transform Find(string name)
	{
		Transform target;
		// deck means the last card of the visible fan named Deck, null when that fan is missing or
		// empty.
		if (name == "deck") {
			CardFanController deck = Visible().Select(go => go.GetComponent<CardFanController>()).FirstOrDefault(f => f != null && f.name == "Deck");
			target = deck == null || deck.LastCard() == null ? null : deck.LastCard().transform;
		} else {
			// Only face-up cards match by short name, so face-down cards cannot be named; failing
			// that, a non-card object with the name is used.
			target = Visible().Select(go => go.GetComponent<CardController>())
				.LastOrDefault(c => c != null && c.Card.CurrentState == CardState.FaceUp && c.Card.ToShortString() == name)?.transform;
			target = target ?? Visible().LastOrDefault(go => go.name == name && go.GetComponent<CardController>() == null)?.transform;
		}
		return target;
	}

	static PointerEventData Pointer(Vector2 position)
	{
		return new PointerEventData { position = position, pointerId = 1 };
	}

	static string Click(string name)
	{
		GameView view = View();
		Vector2? p = Point(name);
		if (view == null || p == null) {
			return "nothing to click named " + name;
		}
		view.OnClick(Pointer(p.Value));
		return null;
	}

	static string Drag(string card, string targetName)
	{
		GameView view = View();
		Vector2? from = Point(card);
		Transform target = Find(targetName);
		// The drop point is the target's position moved one unit left.
		Vector2? to = target == null ? (Vector2?)null : (Vector2)target.position - new Vector2(1, 0);
		if (view == null || from == null || to == null) {
			return "cannot drag " + card + " to " + targetName;
		}
		// A drag is one begin at the source card, a single move to the drop point and an end
		// there.
		view.OnBeginDrag(Pointer(from.Value));
		view.OnDrag(Pointer(to.Value));
		view.OnEndDrag(Pointer(to.Value));
		return null;
	}

	static bool InCard(Transform t)
	{
		return t != null && (t.GetComponent<CardController>() != null || InCard(t.parent));
	}

	/// <summary>
	/// The scene's name, then each active Text, clickable Button, card fan, pie chart and other
	/// Image with a sprite, in the order of the hierarchy.
	/// </summary>
	static string Screen()
	{
		var screen = new StringBuilder("Scene: " + Application.loadedLevelName + "\n");
		// Cards and their parts are skipped; cards show only through their fan's line, face-down
		// ones as ##.
		foreach (var go in Visible().Where(go => !InCard(go.transform))) {
			Text text = go.GetComponent<Text>();
			Button button = go.GetComponent<Button>();
			CardFanController fan = go.GetComponent<CardFanController>();
			PieChart chart = go.GetComponent<PieChart>();
			Image image = go.GetComponent<Image>();
			if (text != null && text.enabled) {
				screen.AppendFormat("{0}: \"{1}\"\n", go.name, text.text);
			}
			if (button != null && button.enabled && button.interactable) {
				screen.AppendFormat("[{0}]\n", go.name);
			}
			if (fan != null) {
				screen.AppendFormat("{0}:{1}\n", go.name, string.Concat(fan.cards.Where(c => c.gameObject.activeSelf)
					.Select(c => " " + (c.Card.CurrentState == CardState.FaceUp ? c.Card.ToShortString() : "##"))));
			}
			if (chart != null) {
				screen.AppendFormat("{0}:{1}\n", go.name, string.Concat(chart.data.Select(d => " " + Math.Round(d.percent) + "%")));
			} else if (image != null && image.enabled && image.sprite != null) {
				// The x scale stands for the fill: 0.37 prints 37%, and a full 1 prints nothing.
				float fill = go.transform.localScale.x;
				screen.AppendFormat("{0}: {1}{2}\n", go.name, image.sprite.name, fill == 1 ? "" : " " + Math.Round(fill * 100) + "%");
			}
		}
		return screen.ToString();
	}
}
