/*
 * Drives an open FishAlmanacMenu with clicks, wheel notches, gamepad shoulders and triggers and a
 * resize, then reads its private offsets and selection through AlmanacKit. The numbers follow from
 * eight fish sorted by name and a page of four rows: the largest list offset is 4, one wheel notch
 * moves three rows, a shoulder press a page less one row (also three), and detail scrolling moves
 * only once detailContentHeight is set, which MeasureLongDetails does at three detail heights.
 */
using FjordInfo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using StardewValley;
using StardewValley.Menus;

namespace Tests;

/// <summary>The open menu on a 1280x500 window: four of the eight fish fit in the list.</summary>
public class AlmanacMenuTests
{
    private static TestHost Open(out FishAlmanacMenu menu)
    {
        var test = AlmanacKit.Start();
        // The viewport is set before opening so the layout the menu builds uses 1280x500.
        Game1.uiViewport = new(0, 0, 1280, 500);
        menu = AlmanacKit.Open(test);
        Assert.Equal(4, Field(menu, "visibleRows"));
        return test;
    }

    private static int Field(FishAlmanacMenu menu, string name) => AlmanacKit.Get<int>(menu, name);

    private static List<ClickableComponent> Rows(FishAlmanacMenu menu) => AlmanacKit.Get<List<ClickableComponent>>(menu, "rows");

    /// <summary>What a drawn frame measures for a long entry: three screens of details.</summary>
    private static void MeasureLongDetails(FishAlmanacMenu menu)
        => AlmanacKit.Set(menu, "detailContentHeight", AlmanacKit.Layout(menu).DetailContent.Height * 3);

    [Fact]
    public void Clicking_the_open_tab_keeps_the_place_and_another_tab_starts_over()
    {
        using var test = Open(out var menu);
        AlmanacKit.Wheel(menu, AlmanacKit.Layout(menu).List, -120);
        AlmanacKit.Click(menu, Rows(menu)[1].bounds);

        // Tab 0 is already open, so the place stays: offset 3 from the notch, and row 1 selected
        // index 4.
        AlmanacKit.Click(menu, AlmanacKit.Layout(menu).TabBounds[0]);
        Assert.Equal((3, 4, 8), (Field(menu, "firstVisibleFish"), Field(menu, "selected"), AlmanacKit.Names(menu).Length));

        // Another tab resets offset and selection to 0 and rebuilds the rows for its single fish.
        AlmanacKit.Click(menu, AlmanacKit.Layout(menu).TabBounds[4]);
        Assert.Equal(("winter", 0, 0), (AlmanacKit.Get<string>(menu, "filter"), Field(menu, "firstVisibleFish"), Field(menu, "selected")));
        Assert.Equal(["Sturgeon"], AlmanacKit.Names(menu));
        Assert.Single(Rows(menu));
    }

    [Fact]
    public void Row_click_selects_the_fish_under_it_in_the_scrolled_list_and_resets_the_details()
    {
        using var test = Open(out var menu);
        AlmanacKit.Wheel(menu, AlmanacKit.Layout(menu).List, -120);
        AlmanacKit.Set(menu, "detailScroll", 40);

        // After one notch the offset is 3, so row 2 is index 5, Sturgeon in name order; the click
        // also returns the detail scroll to 0.
        AlmanacKit.Click(menu, Rows(menu)[2].bounds);

        Assert.Equal(("Sturgeon", 0), (AlmanacKit.Fish(menu)[Field(menu, "selected")].Item.DisplayName, Field(menu, "detailScroll")));
        Assert.Contains("[sound] smallSelect", test.Output);
    }

    [Fact]
    public void Wheel_and_gamepad_scroll_details_that_overflow_else_the_list()
    {
        using var test = Open(out var menu);
        var layout = AlmanacKit.Layout(menu);

        menu.receiveGamePadButton(Buttons.RightShoulder); // a page less one row
        AlmanacKit.Wheel(menu, layout.DetailContent, -120); // nothing measured yet: nothing moves
        Assert.Equal((3, 0), (Field(menu, "firstVisibleFish"), Field(menu, "detailScroll")));
        // Offset 3 plus a notch of 3 is clamped to 4; LeftShoulder then takes it to 1, and a notch
        // up to 0 rather than -2.
        AlmanacKit.Wheel(menu, layout.List, -120); // clamped at the last page
        menu.receiveGamePadButton(Buttons.LeftShoulder);
        Assert.Equal(1, Field(menu, "firstVisibleFish"));
        AlmanacKit.Wheel(menu, layout.List, 120);
        Assert.Equal(0, Field(menu, "firstVisibleFish"));

        MeasureLongDetails(menu);
        // Over the details the wheel moves only the detail scroll, 78 pixels a notch: two down and
        // one up leave 78.
        AlmanacKit.Wheel(menu, layout.DetailContent, -120);
        AlmanacKit.Wheel(menu, layout.DetailContent, -120);
        AlmanacKit.Wheel(menu, layout.DetailContent, 120);
        Assert.Equal((78, 0), (Field(menu, "detailScroll"), Field(menu, "firstVisibleFish")));
        // Each trigger press steps the same 78 pixels, and two LeftTrigger presses from 156 stop
        // at 0.
        menu.receiveGamePadButton(Buttons.RightTrigger);
        Assert.Equal(156, Field(menu, "detailScroll"));
        menu.receiveGamePadButton(Buttons.LeftTrigger);
        menu.receiveGamePadButton(Buttons.LeftTrigger);
        Assert.Equal(0, Field(menu, "detailScroll"));
    }

    [Fact]
    public void Track_clicks_jump_to_the_clicked_share_of_the_list_or_the_details()
    {
        using var test = Open(out var menu);
        var list = AlmanacKit.Get<FishAlmanacRect>(menu, "ListTrack");
        var details = AlmanacKit.Get<FishAlmanacRect>(menu, "DetailTrack");

        // A click on the track's last pixel jumps to the largest offset, 4; a click in the middle
        // gives 2, half of it.
        AlmanacKit.Click(menu, list, list.Bottom - 1);
        AlmanacKit.Click(menu, details, details.Bottom - 1); // nothing measured yet: not a scrollbar
        Assert.Equal((4, 0), (Field(menu, "firstVisibleFish"), Field(menu, "detailScroll")));
        Assert.Equal(4, Rows(menu).Count);
        AlmanacKit.Click(menu, list, list.Y + list.Height / 2);
        Assert.Equal(2, Field(menu, "firstVisibleFish"));

        MeasureLongDetails(menu);
        // Content three detail heights tall scrolls at most two, so the middle of the track gives
        // one detail height, within rounding.
        AlmanacKit.Click(menu, details, details.Y + details.Height / 2);
        Assert.Equal(AlmanacKit.Layout(menu).DetailContent.Height, Field(menu, "detailScroll"), 1.5);
    }

    [Fact]
    public void Resize_lays_the_menu_out_again_and_reclamps_the_list()
    {
        using var test = Open(out var menu);
        // One notch and row 3 select index 6 before the resize.
        AlmanacKit.Wheel(menu, AlmanacKit.Layout(menu).List, -120);
        AlmanacKit.Click(menu, Rows(menu)[3].bounds);
        AlmanacKit.Set(menu, "detailScroll", 40);

        Game1.uiViewport = new(0, 0, 1920, 1080);
        menu.gameWindowSizeChanged(new Rectangle(0, 0, 1280, 500), new Rectangle(0, 0, 1920, 1080));

        var layout = AlmanacKit.Layout(menu);
        // At 1920x1080 the menu is 1280x900, centred at 320,90; all eight rows now fit, so the
        // offset reclamps to 0 while the selection stays 6 and the detail scroll resets.
        Assert.Equal(new FishAlmanacRect(320, 90, 1280, 900), layout.Menu);
        Assert.Equal((0, 6, 0), (Field(menu, "firstVisibleFish"), Field(menu, "selected"), Field(menu, "detailScroll")));
        Assert.Equal((8, layout.TabBounds[2].X), (Rows(menu).Count, AlmanacKit.Get<List<ClickableComponent>>(menu, "tabs")[2].bounds.X));
        Assert.Equal(layout.Menu.Right - 10, menu.upperRightCloseButton!.bounds.Right); // the close button follows the corner
    }
}
