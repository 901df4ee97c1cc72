/*
 * Shows a full-screen fish almanac menu: a filterable, scrollable list of fish on the left and a
 * scrollable detail pane for the selected fish on the right, with locations, facts, sale prices
 * and fish pond outputs. The constructor snapshots the player's catch counts, pairs each fish
 * entry with its item data, sorts by display name, applies the current filter tab and then calls
 * ResizeToViewport, which builds the layout, tab components and visible row components. Input
 * handlers change only the filter, list offset, selection and detail scroll, and RebuildRows
 * regenerates the row components after the list offset, filter or layout changes. Each frame, draw
 * measures the selected fish's details before drawing them, so the detail scroll is clamped
 * against the height of the content actually shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StardewValley;
using StardewValley.Menus;
using StardewValley.ItemTypeDefinitions;

namespace FjordInfo;

internal sealed class FishAlmanacMenu : IClickableMenu
{
    /// <summary>
    /// Qualified item id looked up through ItemRegistry.GetDataOrErrorItem to get the icon drawn
    /// beside pond outcomes whose IsNothing flag is set.
    /// </summary>
    private const string NothingIconId = "(O)__FjordInfo_Nothing__";
    /// <summary>
    /// Pixels kept free at the right of the detail text so wrapped lines do not run under the
    /// detail scrollbar track.
    /// </summary>
    private const int DetailScrollbarWidth = 18;
    /// <summary>
    /// Pixels trimmed from the right of list rows and the list header so row contents stay clear of
    /// the list scrollbar track.
    /// </summary>
    private const int ListScrollbarWidth = 18;
    /// <summary>
    /// One entry per filter tab; the array index is shared with filterIcons, tabs, TabAccent and
    /// the tab component ids (200 + index), so reordering entries changes all of them together.
    /// </summary>
    private static readonly (string Key, string Label, string IconId)[] FilterOptions =
    [
        ("all", "All", "(O)145"),
        ("spring", "Spring", "(O)18"),
        ("summer", "Summer", "(O)402"),
        ("fall", "Fall", "(O)276"),
        ("winter", "Winter", "(O)418")
    ];
    /// <summary>
    /// Every fish from the constructor's data, sorted by display name; it is never changed after
    /// construction and is the source that ApplyFilter copies from.
    /// </summary>
    private readonly List<(FishAlmanacEntry Entry, ParsedItemData Item)> allFish;
    private readonly ParsedItemData[] filterIcons;
    /// <summary>
    /// Snapshot of the player's catch records taken when the menu opens; catches made while the
    /// menu is open are not reflected.
    /// </summary>
    private readonly IReadOnlyDictionary<string, int[]> catchHistory;
    /// <summary>
    /// The filtered subset of allFish currently listed; selected and firstVisibleFish are indexes
    /// into this list, not into allFish.
    /// </summary>
    private readonly List<(FishAlmanacEntry Entry, ParsedItemData Item)> fish = new();
    /// <summary>
    /// Clickable components for the rows currently on screen only; row i shows
    /// fish[firstVisibleFish + i].
    /// </summary>
    private readonly List<ClickableComponent> rows = new();
    private readonly List<ClickableComponent> tabs = new();
    /// <summary>
    /// Price details per item id, computed on first request and reused for the rest of the menu's
    /// life, since draw asks for the selected fish's prices every frame.
    /// </summary>
    private readonly Dictionary<string, FishAlmanacPriceDetails> priceCache = new(StringComparer.Ordinal);
    private FishAlmanacLayout layout;
    private string filter = "all";
    /// <summary>
    /// Number of rows that fit in the list area, taken from the layout on each resize.
    /// </summary>
    private int visibleRows = 1;
    /// <summary>
    /// Index into fish of the topmost visible row.
    /// </summary>
    private int firstVisibleFish;
    private int selected;
    /// <summary>
    /// Detail pane scroll in pixels, measured from the top of the detail content.
    /// </summary>
    private int detailScroll;
    /// <summary>
    /// Total height of the selected fish's details as measured by the last DrawDetails call; the
    /// click and scroll handlers compare it with the visible content height to decide whether the
    /// pane can scroll.
    /// </summary>
    private int detailContentHeight;
    /// <summary>
    /// Width of the catch count column in the list, recomputed on resize from the widest count text
    /// and kept between 24 and 96.
    /// </summary>
    private int catchCountWidth = 24;
    private SpriteFont DetailFont
    {
        get { return Game1.smallFont; }
    }

    /// <summary>
    /// Both dictionaries are keyed by the unqualified object id; fish with no availability entry
    /// get WithAvailability(null).
    /// </summary>
    internal FishAlmanacMenu(
        IDictionary<string, string> fishData,
        IReadOnlyDictionary<string, FishAlmanacAvailability> availability)
        : base(0, 0, 1280, 720, true)
    {
        // Copies fishCaught into an ordinal-keyed dictionary so lookups by id do not depend on
        // culture; when there is no player, an empty dictionary is used instead.
        catchHistory = Game1.player?.fishCaught.Pairs.ToDictionary(
            pair => pair.Key,
            pair => pair.Value,
            StringComparer.Ordinal) ?? new Dictionary<string, int[]>(StringComparer.Ordinal);
        // Each fish key is parsed into an entry and paired with its item data, looked up by
        // prefixing "(O)" to the key; the pairs are sorted by display name using case-insensitive
        // current-culture comparison so the list reads alphabetically.
        allFish = fishData.Select(pair => (
            FishAlmanacEntry.Parse(pair.Key, pair.Value).WithAvailability(
                availability.TryGetValue(pair.Key, out FishAlmanacAvailability value) ? value : null),
            ItemRegistry.GetDataOrErrorItem("(O)" + pair.Key)))
            .OrderBy(pair => pair.Item2.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        filterIcons = FilterOptions.Select(option => ItemRegistry.GetDataOrErrorItem(option.IconId)).ToArray();
        // ApplyFilter must run before ResizeToViewport, because the resize clamps the offset and
        // selection against fish.Count and builds the rows from the filtered list.
        ApplyFilter();
        ResizeToViewport();
    }

    public override void gameWindowSizeChanged(Rectangle oldBounds, Rectangle newBounds)
    {
        // Rebuilds the whole layout for the new viewport; the list offset and selection are
        // clamped to the new row count and the detail scroll resets to the top.
        ResizeToViewport();
    }

    public override void receiveLeftClick(int x, int y, bool playSound = true)
    {
        // The checks run in order and only the first match acts: close button, detail scrollbar
        // track, list scrollbar track, tabs, then rows, so a click on a track never also selects a
        // row.
        if (upperRightCloseButton?.containsPoint(x, y) == true)
        {
            exitThisMenu(playSound);
        }
        else if (DetailTrack.Contains(x, y) && detailContentHeight > layout.DetailContent.Height)
        {
            // Jumps the scroll in proportion to where the track was clicked. Example: track top
            // 100, height 200, click at y 150, content 900 and visible height 500 give maximum 400
            // and a scroll of round(50 / 200 * 400) = 100.
            int maximum = Math.Max(0, detailContentHeight - layout.DetailContent.Height);
            detailScroll = FishAlmanacText.ClampScroll(
                (int)Math.Round((y - DetailTrack.Y) / (double)Math.Max(1, DetailTrack.Height) * maximum),
                detailContentHeight,
                layout.DetailContent.Height);
        }
        else if (ListTrack.Contains(x, y) && fish.Count > visibleRows)
        {
            // The list track works like the detail track but in whole rows: with 40 fish and 10
            // visible rows the maximum offset is 30, so a click halfway down the track shows fish
            // 15 onward.
            int maximum = Math.Max(0, fish.Count - visibleRows);
            firstVisibleFish = FishAlmanacNavigation.ClampListOffset(
                (int)Math.Round((y - ListTrack.Y) / (double)Math.Max(1, ListTrack.Height) * maximum),
                fish.Count,
                visibleRows);
            // Row components cover fixed screen slots but map to fish by offset, so they must be
            // rebuilt whenever firstVisibleFish changes.
            RebuildRows();
        }
        else
        {
            for (int index = 0; index < tabs.Count; index++)
            {
                if (tabs[index].containsPoint(x, y))
                {
                    // Tab index i corresponds to FilterOptions[i] because ResizeToViewport builds
                    // tabs in that order.
                    ChangeFilter(FilterOptions[index].Key);
                    return;
                }
            }
            for (int index = 0; index < rows.Count; index++)
            {
                if (rows[index].containsPoint(x, y))
                {
                    // Translates the clicked on-screen row into an index in the filtered list and
                    // returns the detail pane to the top for the newly selected fish.
                    selected = firstVisibleFish + index;
                    detailScroll = 0;
                    Game1.playSound("smallSelect");
                    break;
                }
            }
        }
    }

    public override void receiveScrollWheelAction(int direction)
    {
        // The mouse position decides which pane scrolls; the detail pane scrolls only when its
        // measured content is taller than its visible area. A positive wheel direction moves
        // toward the top.
        if (layout.DetailContent.Contains(Game1.getMouseX(), Game1.getMouseY()) && detailContentHeight > layout.DetailContent.Height)
        {
            ScrollDetails(direction > 0 ? -1 : 1);
        }
        else if (layout.List.Contains(Game1.getMouseX(), Game1.getMouseY()))
        {
            // The list scrolls three rows per wheel notch, clamped by ScrollList.
            ScrollList(direction > 0 ? -3 : 3);
        }
    }

    public override void receiveGamePadButton(Buttons button)
    {
        if (button == Buttons.LeftTrigger)
        {
            ScrollDetails(-1);
        }
        else if (button == Buttons.RightTrigger)
        {
            ScrollDetails(1);
        }
        else if (button == Buttons.LeftShoulder)
        {
            // Shoulder buttons page the list by one row less than a screenful so one row stays
            // visible across the jump; with a single visible row the step is still 1.
            ScrollList(-Math.Max(1, visibleRows - 1));
        }
        else if (button == Buttons.RightShoulder)
        {
            ScrollList(Math.Max(1, visibleRows - 1));
        }
        else
        {
            // Any other button falls through to the base menu's gamepad handling.
            base.receiveGamePadButton(button);
        }
    }

    public override void snapToDefaultClickableComponent()
    {
        // Snaps to the first visible row, or to the close button when the filtered list is empty.
        currentlySnappedComponent = rows.FirstOrDefault() ?? upperRightCloseButton;
        snapCursorToCurrentSnappedComponent();
    }

    public override void draw(SpriteBatch batch)
    {
        // Draw order sets the stacking: the dimmed backdrop and dialogue box first, then tabs,
        // list, divider and details, with the close button and mouse cursor last so they sit on
        // top.
        batch.Draw(Game1.fadeToBlackRect, new Rectangle(0, 0, Game1.uiViewport.Width, Game1.uiViewport.Height), Color.Black * 0.5f);
        FishAlmanacRect dialogue = layout.DialogueChrome;
        Game1.drawDialogueBox(dialogue.X, dialogue.Y, dialogue.Width, dialogue.Height, false, true);
        batch.Draw(Game1.fadeToBlackRect, ToRectangle(layout.TabBackdrop), new Color(255, 205, 132));
        DrawTabs(batch);
        batch.Draw(Game1.staminaRect, ToRectangle(layout.Separator), Color.SaddleBrown * 0.55f);
        DrawListHeader(batch);
        DrawList(batch);
        DrawListScrollbar(batch);
        // Vertical divider between list and details, 4 pixels wide, spanning the body height.
        batch.Draw(Game1.staminaRect, new Rectangle(layout.DividerX, layout.Body.Y, 4, layout.Body.Height), Color.SaddleBrown * 0.55f);
        DrawDetails(batch);
        DrawDetailScrollbar(batch);
        upperRightCloseButton?.draw(batch);
        drawMouse(batch);
    }

    /// <summary>
    /// Builds the header from the same row geometry as the list rows, so "Fish" lines up with the
    /// names and "Caught" sits over the checkbox and count columns.
    /// </summary>
    private void DrawListHeader(SpriteBatch batch)
    {
        // Two pixels are taken off the header height for the bottom rule drawn at the end of this
        // method.
        FishAlmanacRect content = new FishAlmanacRect(
            layout.ListHeader.X,
            layout.ListHeader.Y,
            Math.Max(1, layout.ListHeader.Width - ListScrollbarWidth),
            layout.ListHeader.Height - 2);
        FishAlmanacListRowGeometry geometry = FishAlmanacListRowGeometry.Create(content, catchCountWidth);
        batch.Draw(Game1.fadeToBlackRect, ToRectangle(layout.ListHeader), Color.Wheat * 0.22f);
        DrawBoldTextInSlot(batch, Game1.smallFont, "Fish", geometry.Label, Game1.textColor);
        // The "Caught" heading spans from the checkbox's left edge to the count column's right
        // edge.
        FishAlmanacRect trailing = new FishAlmanacRect(
            geometry.Checkbox.X,
            content.Y,
            geometry.Count.Right - geometry.Checkbox.X,
            content.Height);
        // The heading is centred within that span. Example: a span of 80 and a text width of 50
        // give an x offset of (80 - 50) / 2 = 15; if the text is wider than the span, the slot is
        // cut to the span and the text is truncated.
        int caughtWidth = Math.Min(trailing.Width, Measure(Game1.smallFont, "Caught") + 2);
        FishAlmanacRect caughtSlot = new FishAlmanacRect(
            trailing.X + Math.Max(0, (trailing.Width - caughtWidth) / 2),
            trailing.Y,
            Math.Max(1, caughtWidth),
            trailing.Height);
        DrawBoldTextInSlot(batch, Game1.smallFont, "Caught", caughtSlot, Game1.textColor);
        batch.Draw(
            Game1.staminaRect,
            new Rectangle(layout.ListHeader.X, layout.ListHeader.Bottom - 2, layout.ListHeader.Width, 2),
            Color.SaddleBrown * 0.45f);
    }

    /// <summary>
    /// Relies on RebuildRows having made no more rows than fish remain after firstVisibleFish, so
    /// fish[entryIndex] stays in range.
    /// </summary>
    private void DrawList(SpriteBatch batch)
    {
        for (int index = 0; index < rows.Count; index++)
        {
            int entryIndex = firstVisibleFish + index;
            var entry = fish[entryIndex];
            Rectangle bounds = rows[index].bounds;
            // The selected fish is highlighted only while its row is on screen; the selection is
            // kept when it scrolls out of view.
            if (entryIndex == selected)
            {
                batch.Draw(Game1.fadeToBlackRect, bounds, Color.Wheat * 0.45f);
            }
            FishAlmanacListRowGeometry geometry = FishAlmanacListRowGeometry.Create(
                new FishAlmanacRect(bounds.X, bounds.Y, bounds.Width, bounds.Height),
                catchCountWidth);
            batch.Draw(entry.Item.GetTexture(), ToRectangle(geometry.Icon), entry.Item.GetSourceRect(), Color.White);
            FishAlmanacCatchStatus catches = GetCatchStatus(entry.Entry.ItemId);
            // Chooses between two 9x9 cells of the cursor sheet for the checkbox, depending on
            // whether the fish has been caught.
            Rectangle state = catches.WasCaught ? new Rectangle(236, 425, 9, 9) : new Rectangle(227, 425, 9, 9);
            batch.Draw(Game1.mouseCursors, ToRectangle(geometry.Checkbox), state, Color.White);
            DrawSafeLine(batch, Game1.smallFont, entry.Item.DisplayName, geometry.Label, Game1.textColor);
            // The count is right-aligned with thousands separators, and dimmed for fish that have
            // never been caught.
            DrawTextInSlot(
                batch,
                Game1.smallFont,
                $"{catches.Count:N0}",
                geometry.Count,
                catches.WasCaught ? Game1.textColor : Game1.textColor * 0.6f,
                rightAligned: true);
        }
    }

    /// <summary>
    /// Reads from the catch history snapshot, not the live player data.
    /// </summary>
    private FishAlmanacCatchStatus GetCatchStatus(string itemId)
    {
        return FishAlmanacCatchHistory.Resolve(itemId, catchHistory);
    }

    private void DrawDetails(SpriteBatch batch)
    {
        // With an empty filtered list, the message is shown and the scroll state is zeroed so the
        // scrollbar and handlers treat the pane as not scrollable.
        if (fish.Count == 0)
        {
            DrawSafeLine(batch, Game1.smallFont, "No fish data is currently available.", layout.Details, Game1.textColor);
            detailContentHeight = 0;
            detailScroll = 0;
            return;
        }
        // Clamps selected here because it can be left out of range by a filter change or resize
        // before this draw.
        selected = Math.Clamp(selected, 0, fish.Count - 1);
        var current = fish[selected];
        FishAlmanacPriceDetails prices = GetPrices(current.Entry.ItemId);
        SpriteFont font = DetailFont;
        DrawSelectedFishHeader(batch, current.Item, font);
        int x = layout.DetailContent.X + 4;
        int textWidth = Math.Max(1, layout.DetailContent.Width - DetailScrollbarWidth - 8);
        // Measured before drawing so the scroll clamp uses this fish's height; the measurement
        // must follow the same block order and gaps as the drawing code below, or the scroll range
        // will not match what is drawn.
        detailContentHeight = MeasureDetails(current.Entry, prices, font, textWidth);
        detailScroll = FishAlmanacText.ClampScroll(detailScroll, detailContentHeight, layout.DetailContent.Height);
        // cursor is a y position relative to the top of the detail content; DetailSlot subtracts
        // detailScroll and adds the content origin when converting it to screen coordinates.
        int cursor = 0;
        cursor = DrawDetailBlock(
            batch,
            "Locations: " + current.Entry.Locations,
            font,
            x,
            cursor,
            textWidth,
            8);
        foreach (FishAlmanacFactRow facts in FishAlmanacFacts.Create(current.Entry))
        {
            cursor = DrawFactRow(batch, facts, font, x, cursor, textWidth, 4);
        }
        // The 6 and 8 pixel gaps here must match the ones added in MeasureDetails.
        cursor += 6;
        cursor = DrawPrices(batch, prices, font, x, cursor, textWidth);
        cursor += 8;
        DrawPondOutputs(batch, prices.Pond, font, x, cursor, textWidth);
    }

    /// <summary>
    /// Mirrors DrawDetails step by step, using the Measure and Height counterparts of each drawing
    /// helper.
    /// </summary>
    private int MeasureDetails(
        FishAlmanacEntry entry,
        FishAlmanacPriceDetails prices,
        SpriteFont font,
        int textWidth)
    {
        int height = 0;
        height += BlockHeight(
            "Locations: " + entry.Locations,
            font,
            textWidth,
            8);
        foreach (FishAlmanacFactRow facts in FishAlmanacFacts.Create(entry))
        {
            height += FactRowHeight(facts, font, textWidth, 4);
        }
        height += 6 + MeasurePrices(prices, font, textWidth);
        height += 8 + MeasurePondOutputs(prices.Pond, font, textWidth);
        // The total includes one extra font height after the last block; text in each slot is
        // drawn one font height below the slot's top, as in DrawTextInSlot.
        return height + FontHeight(font);
    }

    private void DrawSelectedFishHeader(SpriteBatch batch, ParsedItemData item, SpriteFont font)
    {
        FishAlmanacRect header = layout.DetailHeader;
        batch.Draw(Game1.fadeToBlackRect, ToRectangle(header), Color.Wheat * 0.16f);
        // Icon size follows the header height minus 6, kept between 24 and 48 pixels, and is
        // centred vertically.
        int icon = Math.Min(48, Math.Max(24, header.Height - 6));
        Rectangle iconBounds = new Rectangle(header.X + 4, header.Y + (header.Height - icon) / 2, icon, icon);
        batch.Draw(item.GetTexture(), iconBounds, item.GetSourceRect(), Color.White);
        // The name fills the width from 8 pixels right of the icon to 4 pixels before the header's
        // right edge, truncated to fit.
        DrawBoldTextInSlot(
            batch,
            font,
            item.DisplayName,
            new FishAlmanacRect(iconBounds.Right + 8, header.Y, Math.Max(1, header.Right - iconBounds.Right - 12), header.Height),
            Game1.textColor);
        batch.Draw(
            Game1.staminaRect,
            new Rectangle(header.X, header.Bottom - 2, header.Width, 2),
            Color.SaddleBrown * 0.35f);
    }

    /// <summary>
    /// Draws a left and right fact side by side in two columns with a 24 pixel gap, each wrapped to
    /// its own width; the row advances by the taller column's height plus gap.
    /// </summary>
    private int DrawFactRow(
        SpriteBatch batch,
        FishAlmanacFactRow facts,
        SpriteFont font,
        int x,
        int cursor,
        int textWidth,
        int gap)
    {
        FishAlmanacPairColumns columns = FishAlmanacPairColumns.Create(textWidth, 24);
        IReadOnlyList<string> left = Wrap(facts.Left, font, columns.LeftWidth);
        IReadOnlyList<string> right = Wrap(facts.Right, font, columns.RightWidth);
        DrawDetailLines(batch, font, left, x + columns.LeftX, cursor, columns.LeftWidth, Game1.textColor);
        // An empty right fact is not drawn, but it is still wrapped, so the row height comes from
        // whichever column is taller.
        if (facts.Right.Length > 0)
        {
            DrawDetailLines(batch, font, right, x + columns.RightX, cursor, columns.RightWidth, Game1.textColor);
        }
        return cursor + Math.Max(LinesHeight(left, font), LinesHeight(right, font)) + gap;
    }

    /// <summary>
    /// Must compute the same height as DrawFactRow for the same row and width.
    /// </summary>
    private static int FactRowHeight(FishAlmanacFactRow facts, SpriteFont font, int textWidth, int gap)
    {
        FishAlmanacPairColumns columns = FishAlmanacPairColumns.Create(textWidth, 24);
        IReadOnlyList<string> left = Wrap(facts.Left, font, columns.LeftWidth);
        IReadOnlyList<string> right = Wrap(facts.Right, font, columns.RightWidth);
        return Math.Max(LinesHeight(left, font), LinesHeight(right, font)) + gap;
    }

    private FishAlmanacPriceDetails GetPrices(string fishItemId)
    {
        return priceCache.TryGetValue(fishItemId, out FishAlmanacPriceDetails value)
            ? value
            : priceCache[fishItemId] = FishAlmanacPriceDetails.Create(fishItemId, Game1.player.UniqueMultiplayerID);
    }

    private int DrawPrices(
        SpriteBatch batch,
        FishAlmanacPriceDetails prices,
        SpriteFont font,
        int x,
        int cursor,
        int textWidth)
    {
        // Product rows are derived from the price details each time; their order (roe, then
        // preserved roe) is the same in drawing and measuring.
        IReadOnlyList<(FishAlmanacProduct Product, string Label)> productRows = GetProductRows(prices);
        FishAlmanacPriceColumns columns = GetPriceColumns(prices, font, textWidth);
        // When FishAlmanacPriceColumns reports IsStacked, each item gets its own label line
        // followed by a wrapped "Price / Smoked" line instead of a table.
        if (columns.IsStacked)
        {
            cursor = DrawDetailBlock(batch, "Prices", font, x, cursor, textWidth, 2);
            foreach (var price in prices.FishPrices)
            {
                // Label lines that fall outside the visible detail content are skipped, but the
                // cursor still advances, so the following rows keep their positions.
                FishAlmanacRect labelSlot = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
                if (layout.DetailContent.Contains(labelSlot))
                {
                    DrawQualityIcon(batch, price.Quality, labelSlot.X, labelSlot.Y, font);
                    DrawTextInSlot(
                        batch,
                        font,
                        price.Label,
                        new FishAlmanacRect(
                            labelSlot.X + (price.Quality > 0 ? 20 : 0),
                            labelSlot.Y,
                            labelSlot.Width - (price.Quality > 0 ? 20 : 0),
                            labelSlot.Height),
                        Game1.textColor);
                }
                cursor += LineAdvance(font);
                cursor = DrawDetailBlock(
                    batch,
                    $"Price: {price.Price:N0}g   Smoked: {price.SmokedPrice:N0}g",
                    font,
                    x,
                    cursor,
                    textWidth,
                    4);
            }
            foreach (var row in productRows)
            {
                FishAlmanacProduct product = row.Product;
                string label = row.Label;
                FishAlmanacRect productLabelSlot = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
                if (layout.DetailContent.Contains(productLabelSlot))
                {
                    DrawProductIcon(batch, product, productLabelSlot.X, productLabelSlot.Y, font);
                    DrawTextInSlot(
                        batch,
                        font,
                        label,
                        new FishAlmanacRect(productLabelSlot.X + 20, productLabelSlot.Y, Math.Max(1, productLabelSlot.Width - 20), productLabelSlot.Height),
                        Game1.textColor);
                }
                cursor += LineAdvance(font);
                cursor = DrawDetailBlock(
                    batch,
                    $"Price: {product.Price:N0}g",
                    font,
                    x,
                    cursor,
                    textWidth,
                    4);
            }
            return cursor + 4;
        }

        // Table mode: one header row, then one row per fish quality and per product, each exactly
        // one line advance tall.
        int rowHeight = LineAdvance(font);
        FishAlmanacRect headerSlot = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
        if (layout.DetailContent.Contains(headerSlot))
        {
            DrawBoldTextInSlot(batch, font, "Item", Offset(headerSlot, columns.ItemX, columns.ItemWidth), Game1.textColor);
            DrawBoldTextInSlot(batch, font, "Price", Offset(headerSlot, columns.PriceX, columns.PriceWidth), Game1.textColor);
            DrawBoldTextInSlot(batch, font, "Smoked", Offset(headerSlot, columns.SmokedX, columns.SmokedWidth), Game1.textColor);
            // The rule under the table headings is placed using the same one-font-height offset at
            // which the text itself is drawn.
            batch.Draw(
                Game1.staminaRect,
                new Rectangle(headerSlot.X, headerSlot.Y + FontHeight(font) + rowHeight - 2, headerSlot.Width, 2),
                Color.SaddleBrown * 0.45f);
        }
        cursor += rowHeight;
        foreach (var price in prices.FishPrices)
        {
            FishAlmanacRect row = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
            if (layout.DetailContent.Contains(row))
            {
                DrawQualityIcon(batch, price.Quality, row.X, row.Y, font);
                // The item column is narrowed by the same 20 pixels by which the label is shifted,
                // so the label cannot spill into the price column.
                FishAlmanacRect labelSlot = Offset(
                    row,
                    columns.ItemX + (price.Quality > 0 ? 20 : 0),
                    columns.ItemWidth - (price.Quality > 0 ? 20 : 0));
                DrawTextInSlot(
                    batch,
                    font,
                    price.Label,
                    labelSlot,
                    Game1.textColor);
                DrawTextInSlot(batch, font, $"{price.Price:N0}g", Offset(row, columns.PriceX, columns.PriceWidth), Game1.textColor);
                DrawTextInSlot(batch, font, $"{price.SmokedPrice:N0}g", Offset(row, columns.SmokedX, columns.SmokedWidth), Game1.textColor);
            }
            cursor += rowHeight;
        }
        foreach (var row in productRows)
        {
            FishAlmanacProduct product = row.Product;
            string label = row.Label;
            FishAlmanacRect productRow = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
            if (layout.DetailContent.Contains(productRow))
            {
                DrawProductIcon(batch, product, productRow.X, productRow.Y, font);
                DrawTextInSlot(
                    batch,
                    font,
                    label,
                    Offset(productRow, columns.ItemX + 20, columns.ItemWidth - 20),
                    Game1.textColor);
                // Product rows have no smoked price, so the smoked column is left empty for them.
                DrawTextInSlot(
                    batch,
                    font,
                    $"{product.Price:N0}g",
                    Offset(productRow, columns.PriceX, columns.PriceWidth),
                    Game1.textColor);
            }
            cursor += rowHeight;
        }
        return cursor + 4;
    }

    /// <summary>
    /// Must match DrawPrices in both layouts; in table mode the header counts as the extra line, so
    /// 3 qualities plus 2 products give 6 line advances plus 4.
    /// </summary>
    private int MeasurePrices(FishAlmanacPriceDetails prices, SpriteFont font, int textWidth)
    {
        FishAlmanacPriceColumns columns = GetPriceColumns(prices, font, textWidth);
        IReadOnlyList<(FishAlmanacProduct Product, string Label)> productRows = GetProductRows(prices);
        if (!columns.IsStacked)
        {
            return LineAdvance(font) * (prices.FishPrices.Count + productRows.Count + 1) + 4;
        }

        int height = BlockHeight("Prices", font, textWidth, 2);
        foreach (var price in prices.FishPrices)
        {
            height += LineAdvance(font);
            height += BlockHeight(
                $"Price: {price.Price:N0}g   Smoked: {price.SmokedPrice:N0}g",
                font,
                textWidth,
                4);
        }
        foreach (var row in productRows)
        {
            FishAlmanacProduct product = row.Product;
            height += LineAdvance(font);
            height += BlockHeight($"Price: {product.Price:N0}g", font, textWidth, 4);
        }
        return height + 4;
    }

    /// <summary>
    /// Each column is as wide as its widest cell, but never narrower than the space its bold
    /// heading needs. Item cells include 20 pixels for the icon. The widths and a 12 pixel spacing
    /// are passed to FishAlmanacPriceColumns.Create.
    /// </summary>
    private static FishAlmanacPriceColumns GetPriceColumns(
        FishAlmanacPriceDetails prices,
        SpriteFont font,
        int textWidth)
    {
        IReadOnlyList<(FishAlmanacProduct Product, string Label)> productRows = GetProductRows(prices);
        int itemWidth = Math.Max(
            FishAlmanacBoldText.RequiredSlotWidth(Measure(font, "Item")),
            prices.FishPrices.Select(price => Measure(font, price.Label) + 20)
                .Concat(productRows.Select(row => Measure(font, row.Label) + 20)).Max());
        int priceWidth = Math.Max(
            FishAlmanacBoldText.RequiredSlotWidth(Measure(font, "Price")),
            prices.FishPrices.Select(price => Measure(font, $"{price.Price:N0}g"))
                .Concat(productRows.Select(row => Measure(font, $"{row.Product.Price:N0}g"))).Max());
        int smokedWidth = Math.Max(
            FishAlmanacBoldText.RequiredSlotWidth(Measure(font, "Smoked")),
            prices.FishPrices.Max(price => Measure(font, $"{price.SmokedPrice:N0}g")));
        return FishAlmanacPriceColumns.Create(textWidth, itemWidth, priceWidth, smokedWidth, 12);
    }

    /// <summary>
    /// Returns between zero and two rows, adding roe and preserved roe only when they are present.
    /// </summary>
    private static IReadOnlyList<(FishAlmanacProduct Product, string Label)> GetProductRows(FishAlmanacPriceDetails prices)
    {
        var rows = new List<(FishAlmanacProduct Product, string Label)>(2);
        if (prices.Roe is not null)
        {
            rows.Add((prices.Roe, "Roe"));
        }
        if (prices.PreservedRoe is not null)
        {
            // The preserved roe label is chosen from the preserved item's qualified id.
            rows.Add((prices.PreservedRoe, FishAlmanacProductLabels.Preserved(prices.PreservedRoe.Item.QualifiedItemId)));
        }
        return rows;
    }

    private static void DrawProductIcon(
        SpriteBatch batch,
        FishAlmanacProduct product,
        int x,
        int y,
        SpriteFont font)
    {
        DrawItemIcon(batch, product.Item, x, y, font);
    }

    /// <summary>
    /// Draws the heading, then either a single message (not compatible, or no outputs), or, for
    /// each population snapshot, a heading followed by one indented line per possible outcome.
    /// </summary>
    private int DrawPondOutputs(
        SpriteBatch batch,
        FishAlmanacPondDetails pond,
        SpriteFont font,
        int x,
        int cursor,
        int textWidth)
    {
        cursor = DrawSectionHeading(batch, "Fish Pond Outputs", font, x, cursor, textWidth, 4);
        if (!pond.IsCompatible)
        {
            return DrawDetailBlock(batch, "Not compatible with fish ponds.", font, x, cursor, textWidth, 4);
        }
        if (pond.Outputs.Count == 0)
        {
            return DrawDetailBlock(batch, "No rewards are configured.", font, x, cursor, textWidth, 4);
        }

        // Each snapshot's outcome list comes from pond.Outcomes for that snapshot's population;
        // MeasurePondOutputs calls the same method, so both see the same row count.
        foreach (FishAlmanacPondSnapshot snapshot in pond.DisplaySnapshots())
        {
            cursor = DrawDetailBlock(
                batch,
                FishAlmanacPondText.SnapshotHeading(snapshot.Label, snapshot.Population),
                font,
                x,
                cursor,
                textWidth,
                2);
            foreach (FishAlmanacPondOutcome outcome in pond.Outcomes(snapshot.Population))
            {
                // Outcome rows are indented 12 pixels beneath the snapshot heading.
                FishAlmanacRect row = DetailSlot(x + 12, cursor, Math.Max(1, textWidth - 12), DrawingLineHeight(font));
                if (layout.DetailContent.Contains(row))
                {
                    int iconSize = PondOutcomeIconSize(font);
                    ParsedItemData icon = outcome.IsNothing
                        ? ItemRegistry.GetDataOrErrorItem(NothingIconId)
                        : ItemRegistry.GetDataOrErrorItem(outcome.Item.QualifiedItemId);
                    DrawParsedItemIcon(batch, icon, row.X, row.Y, font, iconSize);
                    // Outcomes with IsNothing show only their label; other outcomes append the
                    // stack quantity from min and max stack, followed by "x".
                    string name = outcome.IsNothing
                        ? outcome.Label
                        : outcome.Label + " " + FishAlmanacPondText.Quantity(outcome.MinStack, outcome.MaxStack) + "x";
                    DrawTextInSlot(
                        batch,
                        font,
                        name + " — " + FishAlmanacPondText.Percent(outcome.Chance),
                        new FishAlmanacRect(
                            row.X + iconSize + 8,
                            row.Y,
                            Math.Max(1, row.Width - iconSize - 8),
                            row.Height),
                        Game1.textColor);
                }
                cursor += LineAdvance(font);
            }
            // A 6 pixel gap separates snapshots and is mirrored in MeasurePondOutputs.
            cursor += 6;
        }
        return cursor;
    }

    private static int MeasurePondOutputs(FishAlmanacPondDetails pond, SpriteFont font, int textWidth)
    {
        // The section heading costs one line advance plus its 4 pixel gap, as in
        // DrawSectionHeading.
        int height = LineAdvance(font) + 4;
        if (!pond.IsCompatible)
        {
            return height + BlockHeight("Not compatible with fish ponds.", font, textWidth, 4);
        }
        if (pond.Outputs.Count == 0)
        {
            return height + BlockHeight("No rewards are configured.", font, textWidth, 4);
        }
        foreach (FishAlmanacPondSnapshot snapshot in pond.DisplaySnapshots())
        {
            height += BlockHeight(
                FishAlmanacPondText.SnapshotHeading(snapshot.Label, snapshot.Population),
                font,
                textWidth,
                2);
            // Outcome lines are never wrapped, so each adds exactly one line advance.
            height += pond.Outcomes(snapshot.Population).Count * LineAdvance(font);
            height += 6;
        }
        return height;
    }

    /// <summary>
    /// Draws bold text on one line without wrapping and advances the cursor by a single line
    /// regardless of the text length.
    /// </summary>
    private int DrawSectionHeading(
        SpriteBatch batch,
        string text,
        SpriteFont font,
        int x,
        int cursor,
        int textWidth,
        int gap)
    {
        FishAlmanacRect slot = DetailSlot(x, cursor, textWidth, DrawingLineHeight(font));
        if (layout.DetailContent.Contains(slot))
        {
            DrawBoldTextInSlot(batch, font, text, slot, Game1.textColor);
        }
        return cursor + LineAdvance(font) + gap;
    }

    private static void DrawItemIcon(
        SpriteBatch batch,
        Item product,
        int x,
        int y,
        SpriteFont font)
    {
        int lineHeight = FontHeight(font);
        // Product icons are at most 16 pixels, or the font height if that is smaller.
        int iconSize = Math.Min(16, lineHeight);
        ParsedItemData icon = ItemRegistry.GetDataOrErrorItem(product.QualifiedItemId);
        DrawParsedItemIcon(batch, icon, x, y, font, iconSize);
    }

    private static void DrawParsedItemIcon(
        SpriteBatch batch,
        ParsedItemData item,
        int x,
        int y,
        SpriteFont font,
        int iconSize)
    {
        int lineHeight = FontHeight(font);
        // Icons are placed one font height below the slot's top, the same offset DrawTextInSlot
        // uses for text, and then centred within that line height.
        int slotY = y + lineHeight;
        int iconY = slotY + Math.Max(0, (lineHeight - iconSize) / 2);
        batch.Draw(
            item.GetTexture(),
            new Rectangle(x, iconY, iconSize, iconSize),
            item.GetSourceRect(),
            Color.White);
    }

    private static int PondOutcomeIconSize(SpriteFont font)
    {
        // Pond outcome icons scale with the line advance but stay between 18 and 32 pixels.
        return Math.Clamp(LineAdvance(font), 18, 32);
    }

    /// <summary>
    /// Wraps the text to textWidth, draws the visible lines, and returns the cursor moved past all
    /// lines plus gap.
    /// </summary>
    private int DrawDetailBlock(SpriteBatch batch, string text, SpriteFont font, int x, int cursor, int textWidth, int gap)
    {
        IReadOnlyList<string> lines = Wrap(text, font, textWidth);
        DrawDetailLines(batch, font, lines, x, cursor, textWidth, Game1.textColor);
        return cursor + LinesHeight(lines, font) + gap;
    }

    private void DrawDetailLines(
        SpriteBatch batch,
        SpriteFont font,
        IReadOnlyList<string> lines,
        int x,
        int cursor,
        int textWidth,
        Color color)
    {
        int lineAdvance = LineAdvance(font);
        for (int index = 0; index < lines.Count; index++)
        {
            FishAlmanacRect slot = DetailSlot(
                x,
                cursor + index * lineAdvance,
                textWidth,
                DrawingLineHeight(font));
            if (!layout.DetailContent.Contains(slot))
            {
                continue;
            }
            string line = lines[index];
            DrawTextInSlot(batch, font, line, slot, color);
            // Parts of the line reported by FindDetailLabelRanges are redrawn bold over the plain
            // text. Each part's x comes from the width of the text before it. Example: offset 0
            // with length 10 starts the bold part at slot.X, 2 pixels wider than its measured
            // text.
            foreach ((int offset, int boldWidth) in FishAlmanacText.FindDetailLabelRanges(line))
            {
                int labelX = slot.X + Measure(font, line[..offset]);
                int width = Measure(font, line.Substring(offset, boldWidth)) + 2;
                DrawBoldTextInSlot(
                    batch,
                    font,
                    line.Substring(offset, boldWidth),
                    new FishAlmanacRect(
                        labelX,
                        slot.Y,
                        Math.Min(width, Math.Max(1, slot.Right - labelX)),
                        slot.Height),
                    color);
            }
        }
    }

    /// <summary>
    /// Converts a y position relative to the detail content into screen space by adding the content
    /// top and subtracting the scroll; width and height are kept at least 1.
    /// </summary>
    private FishAlmanacRect DetailSlot(int x, int contentY, int width, int height)
    {
        return new FishAlmanacRect(
            x,
            layout.DetailContent.Y + contentY - detailScroll,
            Math.Max(1, width),
            Math.Max(1, height));
    }

    private static int BlockHeight(string text, SpriteFont font, int textWidth, int gap) =>
        LinesHeight(Wrap(text, font, textWidth), font) + gap;

    private static IReadOnlyList<string> Wrap(string text, SpriteFont font, int textWidth) =>
        FishAlmanacText.Wrap(text, textWidth, value => Measure(font, value));

    private static int LinesHeight(IReadOnlyList<string> lines, SpriteFont font) =>
        lines.Count * LineAdvance(font);

    /// <summary>
    /// Line spacing is the font height plus 2 pixels, as computed by FishAlmanacText.LineAdvance.
    /// </summary>
    private static int LineAdvance(SpriteFont font) =>
        FishAlmanacText.LineAdvance(FontHeight(font), 2);

    private static int DrawingLineHeight(SpriteFont font) => FishAlmanacText.DrawingLineHeight(FontHeight(font));

    /// <summary>
    /// Widths are rounded up to whole pixels, so the layout never underestimates the space text
    /// needs.
    /// </summary>
    private static int Measure(SpriteFont font, string text) =>
        (int)Math.Ceiling(font.MeasureString(text).X);

    /// <summary>
    /// Moves a row rectangle right by x and sets its width to at least 1, keeping the row's y and
    /// height.
    /// </summary>
    private static FishAlmanacRect Offset(FishAlmanacRect row, int x, int width)
    {
        return new FishAlmanacRect(row.X + x, row.Y, Math.Max(1, width), row.Height);
    }

    private static void DrawTextInSlot(
        SpriteBatch batch,
        SpriteFont font,
        string text,
        FishAlmanacRect slot,
        Color color,
        bool rightAligned = false,
        bool centered = false)
    {
        // Text is first truncated to the slot width, so right alignment and centring are computed
        // from the width of the text actually drawn.
        text = FitLine(text, font, slot.Width);
        float width = font.MeasureString(text).X;
        float x = rightAligned
            ? slot.Right - width
            : centered
                ? slot.X + (slot.Width - width) / 2f
                : slot.X;
        // Text is drawn one font height below the slot's top; icons and rules elsewhere in the
        // file use the same offset to line up with it.
        batch.DrawString(font, text, new Vector2(x, slot.Y + FontHeight(font)), color);
    }

    private static void DrawSafeLine(
        SpriteBatch batch,
        SpriteFont font,
        string text,
        FishAlmanacRect slot,
        Color color)
    {
        DrawTextInSlot(batch, font, text, slot, color);
    }

    private static void DrawBoldTextInSlot(
        SpriteBatch batch,
        SpriteFont font,
        string text,
        FishAlmanacRect slot,
        Color color)
    {
        // Faux bold: the same fitted text is drawn twice, the second time one pixel to the left of
        // the first. Fitting to width minus 1 first ensures both copies show the same truncated
        // string.
        text = FitLine(text, font, Math.Max(1, slot.Width - 1));
        DrawTextInSlot(
            batch,
            font,
            text,
            new FishAlmanacRect(slot.X + 1, slot.Y, Math.Max(1, slot.Width - 1), slot.Height),
            color);
        DrawTextInSlot(batch, font, text, slot, color);
    }

    /// <summary>
    /// Returns the text unchanged if it fits; otherwise it binary-searches for the longest prefix
    /// that, with trailing spaces trimmed and "..." appended, fits maxWidth. If no prefix fits, the
    /// result is "...", even when that is wider than maxWidth.
    /// </summary>
    private static string FitLine(string value, SpriteFont font, int maxWidth)
    {
        if (maxWidth <= 0)
        {
            return "";
        }
        if (font.MeasureString(value).X <= maxWidth)
        {
            return value;
        }

        int low = 0;
        int high = value.Length;
        while (low < high)
        {
            // Rounds the midpoint up so that setting low = mid always makes progress. Example: low
            // 3 and high 4 give mid 4; on failure high drops to 3 and the loop ends.
            int mid = (low + high + 1) / 2;
            string candidate = value[..mid].TrimEnd() + "...";
            if (font.MeasureString(candidate).X <= maxWidth)
            {
                low = mid;
            }
            else
            {
                high = mid - 1;
            }
        }
        return value[..low].TrimEnd() + "...";
    }

    private static int FontHeight(SpriteFont font)
    {
        // Measuring "Tg" covers both a tall capital and a descender; the height is rounded up and
        // is at least 1.
        return Math.Max(1, (int)Math.Ceiling(font.MeasureString("Tg").Y));
    }

    private static void DrawQualityIcon(SpriteBatch batch, int quality, int x, int y, SpriteFont font)
    {
        if (quality <= 0)
        {
            return;
        }
        // Qualities 1 to 3 use successive 8 pixel cells along one row of the cursor sheet; quality
        // 4 and above use a separate cell.
        Rectangle source = quality < 4
            ? new Rectangle(338 + ((quality - 1) * 8), 400, 8, 8)
            : new Rectangle(346, 392, 8, 8);
        int lineHeight = FontHeight(font);
        int size = Math.Min(16, lineHeight);
        int slotY = y + lineHeight;
        batch.Draw(
            Game1.mouseCursors,
            new Rectangle(x, slotY + Math.Max(0, (lineHeight - size) / 2), size, size),
            source,
            Color.White);
    }

    private void DrawDetailScrollbar(SpriteBatch batch)
    {
        FishAlmanacRect track = DetailTrack;
        // The thumb is computed by FishAlmanacScrollbarMetrics from the track height, content
        // height, visible height, scroll position and a 24 pixel minimum; it is hidden when the
        // metrics say the content fits.
        DrawScrollbar(batch, track, FishAlmanacScrollbarMetrics.Create(
            track.Height,
            detailContentHeight,
            layout.DetailContent.Height,
            detailScroll,
            24));
    }

    /// <summary>
    /// A 4 pixel wide track 8 pixels in from the right edge of the detail content, inset 4 pixels
    /// top and bottom; it also serves as the click target in receiveLeftClick.
    /// </summary>
    private FishAlmanacRect DetailTrack => new FishAlmanacRect(
        layout.DetailContent.Right - 8,
        layout.DetailContent.Y + 4,
        4,
        Math.Max(1, layout.DetailContent.Height - 8));

    private void DrawListScrollbar(SpriteBatch batch)
    {
        FishAlmanacRect track = ListTrack;
        // The list scrolls in whole rows, but the metrics are given in pixels by multiplying the
        // fish count and the offset by the row height.
        DrawScrollbar(batch, track, FishAlmanacScrollbarMetrics.Create(
            track.Height,
            fish.Count * layout.RowHeight,
            layout.ListContent.Height,
            firstVisibleFish * layout.RowHeight,
            24));
    }

    private FishAlmanacRect ListTrack => new FishAlmanacRect(
        layout.ListContent.Right - 8,
        layout.ListContent.Y + 4,
        4,
        Math.Max(1, layout.ListContent.Height - 8));

    private static void DrawScrollbar(
        SpriteBatch batch,
        FishAlmanacRect track,
        FishAlmanacScrollbarMetrics metrics)
    {
        if (!metrics.IsVisible)
        {
            return;
        }
        batch.Draw(Game1.staminaRect, ToRectangle(track), Color.SaddleBrown * 0.25f);
        // The thumb is 2 pixels wider than the track on each side, so it stays visible over the
        // thin track.
        batch.Draw(
            Game1.staminaRect,
            new Rectangle(track.X - 2, track.Y + metrics.ThumbY, track.Width + 4, metrics.ThumbHeight),
            Color.SaddleBrown * 0.72f);
    }

    private void ScrollDetails(int direction)
    {
        // Scrolls three font heights per step, at least 24 pixels; for example, a font height of
        // 20 gives 60 pixels, clamped to the content range.
        int step = Math.Max(24, FontHeight(DetailFont) * 3);
        detailScroll = FishAlmanacText.ClampScroll(
            detailScroll + direction * step,
            detailContentHeight,
            layout.DetailContent.Height);
    }

    /// <summary>
    /// amount is a signed number of rows; the offset is clamped by FishAlmanacNavigation, and the
    /// sound plays even when the clamp leaves the offset unchanged.
    /// </summary>
    private void ScrollList(int amount)
    {
        int requestedOffset = firstVisibleFish + amount;
        firstVisibleFish = FishAlmanacNavigation.ClampListOffset(requestedOffset, fish.Count, visibleRows);
        RebuildRows();
        Game1.playSound("shwip");
        // With snappy menus, the cursor returns to the first visible row, because the previously
        // snapped row component has been replaced.
        if (Game1.options.SnappyMenus)
        {
            snapToDefaultClickableComponent();
        }
    }

    private void DrawTabs(SpriteBatch batch)
    {
        for (int index = 0; index < tabs.Count; index++)
        {
            ClickableComponent tab = tabs[index];
            // Selected tabs use brighter paper, a stronger frame, accent and text, and a
            // full-opacity icon; the others are drawn faded.
            bool isSelected = FilterOptions[index].Key == filter;
            Color accent = TabAccent(index);
            FishAlmanacFolderTabGeometry geometry = FishAlmanacFolderTabGeometry.Create(
                new FishAlmanacRect(tab.bounds.X, tab.bounds.Y, tab.bounds.Width, tab.bounds.Height),
                isSelected);
            Color paper = isSelected ? new Color(255, 226, 164) : new Color(222, 190, 132);
            batch.Draw(Game1.fadeToBlackRect, ToRectangle(geometry.Body), paper * (isSelected ? 0.95f : 0.72f));
            batch.Draw(Game1.fadeToBlackRect, ToRectangle(geometry.Cap), paper * (isSelected ? 0.95f : 0.72f));
            DrawFrame(batch, ToRectangle(geometry.Body), Color.SaddleBrown * (isSelected ? 0.9f : 0.55f), 2);
            DrawFrame(batch, ToRectangle(geometry.Cap), Color.SaddleBrown * (isSelected ? 0.9f : 0.55f), 2);
            batch.Draw(Game1.fadeToBlackRect, ToRectangle(geometry.Accent), accent * (isSelected ? 0.95f : 0.55f));
            // The icon and label are centred together in the tab body, with at least 4 pixels of
            // left padding; the icon scales with the body height between 16 and 28 pixels.
            int iconSize = Math.Min(28, Math.Max(16, geometry.Body.Height - 10));
            int labelWidth = Measure(Game1.smallFont, FilterOptions[index].Label);
            int groupWidth = iconSize + 6 + labelWidth;
            int groupX = geometry.Body.X + Math.Max(4, (geometry.Body.Width - groupWidth) / 2);
            Rectangle icon = new Rectangle(
                groupX,
                geometry.Body.Y + (geometry.Body.Height - iconSize) / 2,
                iconSize,
                iconSize);
            var parsed = filterIcons[index];
            batch.Draw(
                parsed.GetTexture(),
                icon,
                parsed.GetSourceRect(),
                isSelected ? Color.White : Color.White * 0.75f);
            DrawBoldTextInSlot(
                batch,
                Game1.smallFont,
                FilterOptions[index].Label,
                new FishAlmanacRect(
                    icon.Right + 6,
                    geometry.Body.Y,
                    Math.Max(1, geometry.Body.Right - icon.Right - 10),
                    geometry.Body.Height),
                isSelected ? Game1.textColor : Game1.textColor * 0.75f);
        }
    }

    private static void DrawFrame(SpriteBatch batch, Rectangle bounds, Color color, int thickness)
    {
        // Thickness is limited to half the smaller side so opposite edges never overlap past the
        // centre; for example, a 3 by 10 box limits thickness 2 to 1.
        thickness = Math.Clamp(thickness, 1, Math.Max(1, Math.Min(bounds.Width, bounds.Height) / 2));
        batch.Draw(Game1.staminaRect, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
        batch.Draw(
            Game1.staminaRect,
            new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness),
            color);
        batch.Draw(Game1.staminaRect, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
        batch.Draw(
            Game1.staminaRect,
            new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height),
            color);
    }

    /// <summary>
    /// Accent colours are looked up by tab index; index 0 (All) and any index past 4 use the
    /// default colour.
    /// </summary>
    private static Color TabAccent(int index)
    {
        switch (index)
        {
            case 1: return new Color(100, 168, 82);
            case 2: return new Color(229, 174, 62);
            case 3: return new Color(201, 108, 54);
            case 4: return new Color(103, 165, 201);
            default: return new Color(181, 139, 91);
        }
    }

    private void ChangeFilter(string newFilter)
    {
        // Clicking the tab that is already active does nothing: no sound, and the scroll and
        // selection are kept.
        if (filter == newFilter)
        {
            return;
        }
        // The new filter is applied before the offset, selection and scroll are reset to the top,
        // and the rows are rebuilt last so they map to the new list.
        filter = newFilter;
        ApplyFilter();
        firstVisibleFish = 0;
        selected = 0;
        detailScroll = 0;
        RebuildRows();
        Game1.playSound("smallSelect");
        if (Game1.options.SnappyMenus)
        {
            snapToDefaultClickableComponent();
        }
    }

    private void ApplyFilter()
    {
        // Rebuilds the filtered list in place from allFish, keeping the alphabetical order; it
        // does not touch the selection or offset, so callers must clamp or reset them.
        fish.Clear();
        fish.AddRange(allFish.Where(entry => FishAlmanacFilters.Includes(entry.Entry, filter)));
    }

    private void ResizeToViewport()
    {
        layout = FishAlmanacLayout.Create(
            Game1.uiViewport.Width,
            Game1.uiViewport.Height,
            FontHeight(Game1.smallFont),
            FilterOptions.Length);
        // The count column fits the widest formatted catch count across all fish, not just the
        // filtered ones, so its width does not change when switching tabs. An empty fish list
        // falls back to the width of "0".
        int maximumCountWidth = allFish
            .Select(entry => Measure(Game1.smallFont, $"{GetCatchStatus(entry.Entry.ItemId).Count:N0}"))
            .DefaultIfEmpty(Measure(Game1.smallFont, "0"))
            .Max();
        int minimumCountWidth = FishAlmanacListColumnLabels.MinimumCountWidth(
            Measure(Game1.smallFont, "Caught"));
        // Example: if the widest count measures 40 and the "Caught" minimum is 52, the column is
        // 52; the result is always kept between 24 and 96.
        catchCountWidth = Math.Clamp(Math.Max(maximumCountWidth, minimumCountWidth), 24, 96);
        xPositionOnScreen = layout.Menu.X;
        yPositionOnScreen = layout.Menu.Y;
        width = layout.Menu.Width;
        height = layout.Menu.Height;
        visibleRows = layout.VisibleRows;
        // The base close button is recreated and then moved 10 pixels in from the menu's top-right
        // corner.
        initializeUpperRightCloseButton();
        if (upperRightCloseButton is not null)
        {
            upperRightCloseButton.bounds.X = layout.Menu.Right - upperRightCloseButton.bounds.Width - 10;
            upperRightCloseButton.bounds.Y = layout.Menu.Y + 10;
        }
        tabs.Clear();
        for (int index = 0; index < FilterOptions.Length; index++)
        {
            // Tab ids are 200 + index, with left and right neighbours pointing to adjacent tabs
            // and none past either end; moving down from a tab goes to id 0, the first visible
            // row.
            tabs.Add(new ClickableComponent(ToRectangle(layout.TabBounds[index]), FilterOptions[index].Label)
            {
                myID = 200 + index,
                leftNeighborID = index == 0 ? -1 : 199 + index,
                rightNeighborID = index + 1 == FilterOptions.Length ? -1 : 201 + index,
                downNeighborID = 0
            });
        }
        firstVisibleFish = FishAlmanacNavigation.ClampListOffset(firstVisibleFish, fish.Count, visibleRows);
        selected = Math.Clamp(selected, 0, Math.Max(0, fish.Count - 1));
        // The detail scroll always resets on resize, because wrapped heights change with the new
        // widths.
        detailScroll = 0;
        RebuildRows();
    }

    private void RebuildRows()
    {
        rows.Clear();
        // Creates only as many rows as there are fish left to show. Example: 30 fish, offset 25
        // and 10 visible rows give 5 rows.
        int rowCount = Math.Min(visibleRows, Math.Max(0, fish.Count - firstVisibleFish));
        // Id of the active tab, which the first row uses as its up neighbour so gamepad navigation
        // goes back to the current filter.
        int currentFilterId = 200 + Array.FindIndex(FilterOptions, option => option.Key == filter);
        for (int index = 0; index < rowCount; index++)
        {
            rows.Add(new ClickableComponent(
                new Rectangle(
                    layout.ListContent.X,
                    layout.ListContent.Y + index * layout.RowHeight,
                    Math.Max(1, layout.ListContent.Width - ListScrollbarWidth),
                    layout.RowHeight - 2),
                "")
            {
                // Row ids equal their on-screen index, which matches the downNeighborID of 0 given
                // to each tab.
                myID = index,
                upNeighborID = index == 0 ? currentFilterId : index - 1,
                downNeighborID = index + 1 < rowCount ? index + 1 : -1,
                rightNeighborID = -1
            });
        }
        // The gamepad navigation list is rebuilt from the current rows, the tabs and the close
        // button; null components are left out.
        allClickableComponents = rows
            .Concat(tabs)
            .Concat([upperRightCloseButton])
            .Where(component => component is not null)
            .ToList();
    }

    /// <summary>
    /// Converts the layout's rectangle type to an XNA Rectangle with the same position and size.
    /// </summary>
    private static Rectangle ToRectangle(FishAlmanacRect value) =>
        new Rectangle(value.X, value.Y, value.Width, value.Height);

}
