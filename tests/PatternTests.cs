/*
 * Places a 90-degree turned tiled pattern on a 640 by 960 screen as the news page does, then
 * checks its screen rect and description.
 */
using UnityEngine;
using Xunit;

public class PatternTests
{
	[Fact]
	public void TurnedPatternRunsRightFromTheFirstTileAsThePagesPlaceIt()
	{
		EngineLoop.Reset();
		Screen.SetResolution(640, 960, false);
		FMapLevelGridTiledSprite pattern = new FMapLevelGridTiledSprite();
		pattern.Angle = 90;
		pattern.SetBackground("DialogPattern.png", 65, 200, new Vector2(1, 3));
		// As FPageNews: a 600 band 20 under the top, placed at its first tile's centre.
		pattern.AddSimpleConstraintX(600, null, FNode.Sides.Center, FNode.Sides.Center, -300 + 100);
		pattern.AddSimpleConstraintY(65, null, FNode.Sides.Top, FNode.Sides.Top, -20);
		Futile.GetStage("Pattern").AddChild(pattern);
		EngineLoop.Step(0.02f);

		// A width of 600 centred on 640 gives x 20; 20 under the top of 960, with height 65, gives
		// y 875.
		Assert.Equal(new Rect(20, 875, 600, 65).ToString(), pattern.GetScreenRect().ToString());
		Assert.Equal("DialogPattern.png 1x3", pattern.Describe());
	}
}
