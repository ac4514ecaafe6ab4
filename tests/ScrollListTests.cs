using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ScrollListTests
{
	/// <summary>A 200x100 row whose collider writes down a tap that ends on it.</summary>
	private class TapItem : FUIScrollListItem
	{
		public TapItem(string name, List<string> taps)
		{
			Name = name;
			ItemSize = new Vector2(200, 100);
			FUICollider collider = new FUICollider(name + "Collider");
			collider.SetSize(200, 100);
			collider.SignalRelease += (c, touch) => { if (c.ContainsPoint(touch.Position)) taps.Add(name); };
			AddChild(collider);
		}
	}

	/// <summary>Queues a touch that begins at from and ends at to (screen pixels), and runs the frames.</summary>
	private static void Touch(float fromX, float fromY, float toX, float toY)
	{
		Vector2 to = new Vector2(toX, toY);
		Input.QueueFrame(new Touch(0, new Vector2(fromX, fromY), TouchPhase.Began));
		Input.QueueFrame(new Touch(0, to, TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, to, TouchPhase.Ended));
		for (int i = 0; i < 3; i++) EngineLoop.Step(0.02f);
	}

	[Fact]
	public void ListLaysOutScrollsToItsEndAndPassesTapsOnlyInsideIt()
	{
		EngineLoop.Reset();
		Screen.SetResolution(640, 960, false);
		FStage stage = Futile.GetStage("List");
		List<string> taps = new List<string>();

		// 300x300 in the screen's middle (pixels 170..470 by 330..630); five rows of 100 from its top.
		FUIScrollList list = new FUIScrollList("List");
		list.Initialize(new Vector2(300, 300), new Vector2(300, 50));
		list.ClipToExtents = true;
		stage.AddChild(list);
		List<TapItem> items = new List<TapItem>();
		for (int i = 0; i < 5; i++)
		{
			items.Add(new TapItem("Item" + i, taps));
			list.AddItem(items[i]);
		}
		list.LayoutVertical(new Vector2(300, 300), new Vector2(300, 50));
		EngineLoop.Step(0.02f);

		Assert.Equal(new Rect(220, 530, 200, 100).ToString(), items[0].GetScreenRect().ToString());
		Assert.True(items[2].Visible);
		Assert.False(items[3].Visible);

		// A drag up by 150 on the list's margin beside the rows scrolls them with it; row 1 now
		// sticks out over the list's top, and a tap there, outside the list, reaches nothing.
		Touch(445, 400, 445, 550);
		Assert.Equal(new Rect(220, 580, 200, 100).ToString(), items[1].GetScreenRect().ToString());
		Assert.False(items[0].Visible);
		Touch(320, 650, 320, 650);
		Assert.Empty(taps);

		// Dragged up by 300 more, it stops at its end: the last row at the list's bottom.
		Touch(445, 400, 445, 700);
		Assert.Equal(new Rect(220, 330, 200, 100).ToString(), items[4].GetScreenRect().ToString());

		Touch(320, 380, 320, 380);
		Assert.Equal(new[] { "Item4" }, taps);
	}

	[Fact]
	public void MapScrollDragsByItsColliderWhosePressKnowsTheNodeUnderIt()
	{
		EngineLoop.Reset();
		Screen.SetResolution(640, 960, false);
		FStage stage = Futile.GetStage("Map");
		FNode map = new FNode("Map");
		map.AddSimpleConstraintX(1000, null, FNode.Sides.Center, FNode.Sides.Center);
		map.AddSimpleConstraintY(1000, null, FNode.Sides.Center, FNode.Sides.Center);
		FSprite level = new FSprite("Level", "Level.png");
		level.Position = new Vector2(100, 0);
		map.AddChild(level);
		FScrollNode scroll = new FScrollNode("Scroll", map);
		scroll.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center);
		scroll.AddSimpleConstraintY(300, null, FNode.Sides.Center, FNode.Sides.Center);
		List<FNode> pressed = new List<FNode>();
		scroll.Collider.SignalPress += (c, touch) => pressed.Add(scroll.TouchStartChildNode);
		stage.AddChild(scroll);
		EngineLoop.Step(0.02f);

		// Begins on the level node (pixel 420, 480) and drags left by 100: the map follows.
		Touch(420, 480, 320, 480);
		Assert.Equal(new FNode[] { level }, pressed);
		Assert.Equal(new Vector2(-100, 0), map.Position);
	}
}
