/*
 * Tests the space-fleet panel, which the plug-in registers as the overview's only foreign panel.
 * Its counts are drawn through the GUI stub, and the rect it reports is read back through the
 * registered delegate. The panel is placed under the overview's PanelRect when that rect is set.
 * Otherwise it uses the saved PanelX and PanelTop, or docks at the right edge, clamped to the
 * screen. Dragging the title moves and snaps the panel and writes its position to the config file.
 */
using System.IO;
using System.Linq;
using EveNavD.Core;
using EveNavD.Drones;
using UnityEngine;
using Xunit;

public class FleetPanelTests : PluginTest
{
    /// <summary>
    /// These are the texts of the drawn elements in draw order; elements without text are skipped.
    /// </summary>
    private static string[] Labels => GUI.Drawn.Where(d => d.Text != null).Select(d => d.Text).ToArray();

    private static Rect Drawn => OverviewApi.ForeignPanels[0]();

    [Fact]
    public void PanelShowsTheCountsUnderTheOverviewAndListsItsRect()
    {
        // Before any frame has drawn the panel, the reported rect is all zeros.
        Assert.Equal(new Rect(0f, 0f, 0f, 0f), Drawn);
        Launch();
        Assert.Equal(new[] { "SPACE FLEETS", "Engaged", "2", "Idle", "0", "Available", "2" }, Labels);
        // Every drawn element, text or not, uses a scale of 1.5.
        Assert.All(GUI.Drawn, d => Assert.Equal(1.5f, d.Scale));
        Assert.Equal(new Rect(1000f, 370f, 220f, 108f), Drawn);
    }

    [Theory]
    [InlineData("dead")]
    [InlineData("not sailing")]
    [InlineData("fast travelling")]
    [InlineData("paused")]
    [InlineData("fullscreen GUI")]
    [InlineData("ShowPanel off")]
    public void NothingIsDrawnAndTheLastRectKept(string state)
    {
        Host.Frame(Plugin);
        // Zeroing the overview rect would move any fresh layout to the right edge, so an unchanged
        // rect proves that no layout ran.
        OverviewApi.PanelRect = new Rect(0f, 0f, 0f, 0f);
        switch (state)
        {
            case "dead": GameMain.mainPlayer.isAlive = false; break;
            case "not sailing": GameMain.mainPlayer.sailing = false; break;
            case "fast travelling": GameMain.mainPlayer.fastTravelling = true; break;
            case "paused": GameMain.isPaused = true; break;
            case "fullscreen GUI": VFInput.inFullscreenGUI = true; break;
            case "ShowPanel off": DroneCfg.ShowPanel.Value = false; break;
        }
        Host.Frame(Plugin);
        Assert.Empty(GUI.Drawn);
        Assert.Equal(new Rect(1000f, 370f, 220f, 108f), Drawn);
    }

    [Fact]
    public void PanelDocksAtTheRightEdgeWithoutAnOverviewRect_AtASavedPosition_ClampedToTheScreen()
    {
        OverviewApi.PanelRect = new Rect(0f, 0f, 0f, 0f);
        DroneCfg.PanelX.Value = 300f;
        Host.Frame(Plugin);
        // PanelTop is still -1, so the saved PanelX of 300 is ignored and the panel docks at the
        // right edge.
        Assert.Equal(new Rect(1048f, 104f, 220f, 108f), Drawn);
        DroneCfg.PanelTop.Value = 200f;
        Host.Frame(Plugin);
        Assert.Equal(new Rect(300f, 200f, 220f, 108f), Drawn);
        DroneCfg.PanelX.Value = 5000f;
        DroneCfg.PanelTop.Value = 0f;
        Host.Frame(Plugin);
        // An x of 5000 is pulled back on screen, and a top of 0 is pushed down to 4.
        Assert.Equal(new Rect(1056f, 4f, 220f, 108f), Drawn);
    }

    [Fact]
    public void DraggingTheTitleMovesSnapsAndSavesThePanel_ReadBackOnTheNextLoad()
    {
        Host.Frame(Plugin);
        Host.Mouse(1100f, 420f, true);
        Host.Frame(Plugin);
        // The press 50 units below the panel's top is not taken as a title grab, so this drag
        // leaves the panel where it was.
        Host.Mouse(700f, 300f, true);
        Host.Frame(Plugin);
        Assert.Equal(new Rect(1000f, 370f, 220f, 108f), Drawn);

        Host.Mouse(1100f, 380f, false);
        Host.Frame(Plugin);
        Host.Mouse(1100f, 380f, true);
        Host.Frame(Plugin);
        Host.Mouse(700f, 300f, true);
        Host.Frame(Plugin);
        // The grab point sits 100 units right of and 10 units below the panel's corner, so a mouse
        // at 700,300 puts the corner at 600,290.
        Assert.Equal(new Rect(600f, 290f, 220f, 108f), Drawn);
        // 10 units from the left edge and 5 from the bottom: both snap to a 4-unit margin.
        Host.Mouse(110f, 617f, true);
        Host.Frame(Plugin);
        Assert.Equal(new Rect(4f, 608f, 220f, 108f), Drawn);
        // 5 units under the overview: snaps to 2 units under it.
        Host.Mouse(1000f, 375f, true);
        Host.Frame(Plugin);
        // Releasing the mouse ends the drag and writes the position to the config file.
        Host.Mouse(1000f, 375f, false);
        Host.Frame(Plugin);
        Assert.Equal(new Rect(900f, 362f, 220f, 108f), Drawn);
        string cfg = File.ReadAllText(Path.Combine(ConfigDir, "com.prilavel.eve-nav-d.drones.cfg"));
        Assert.Contains("PanelX = 900", cfg);
        Assert.Contains("PanelTop = 362", cfg);

        Host.Send(Plugin, "OnDestroy");
        // A fresh instance reads the saved position back, with no drag needed.
        Plugin = Host.Load(ConfigDir);
        Host.Frame(Plugin);
        Assert.Equal(new Rect(900f, 362f, 220f, 108f), Drawn);
    }

    [Fact]
    public void CountsSplitEngagedIdleAndAvailable()
    {
        Module.moduleFleets[1].fleetEnabled = false;
        Launch();
        Module.moduleFleets[1].fleetEnabled = true;
        Module.moduleFleets[2].fighterCount = 3;
        // A fleet launched by the game itself, not through the entry, is counted as idle rather
        // than engaged.
        Module.LaunchFleet(1, null, GameMain.mainPlayer);
        Host.Frame(Plugin);
        Assert.Equal(new[] { "SPACE FLEETS", "Engaged", "1", "Idle", "1", "Available", "3" }, Labels);
    }
}
