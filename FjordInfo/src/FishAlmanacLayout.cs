/*
 * Builds the Fish Almanac's nested screen regions from a viewport size, a line height and a tab
 * count, and can check that those regions still nest without overlapping. Create works outside-in:
 * it centres a capped menu, insets a content area, then stacks the tabs, a separator and a body,
 * and splits the body into a list column and a details column, each with a header and a content
 * area. Every step clamps sizes to at least 1, so small viewports still give a layout.
 * IsContainedAndNonOverlapping is the only check of the result.
 */
using System.Collections.Generic;

namespace FjordInfo;

/// <summary>Derives every bordered Fish Almanac region from the usable viewport.</summary>
internal sealed record FishAlmanacLayout(
    FishAlmanacRect Menu,
    FishAlmanacRect Content,
    FishAlmanacRect TabBackdrop,
    FishAlmanacRect Tabs,
    IReadOnlyList<FishAlmanacRect> TabBounds,
    FishAlmanacRect Separator,
    FishAlmanacRect Body,
    FishAlmanacRect List,
    FishAlmanacRect ListHeader,
    FishAlmanacRect ListContent,
    FishAlmanacRect Details,
    FishAlmanacRect DetailHeader,
    FishAlmanacRect DetailContent,
    int DividerX,
    int LineHeight,
    int RowHeight,
    int VisibleRows)
{
    /// <summary>
    /// Padding in pixels that the tab backdrop adds on the left, top and right of the tabs, clipped
    /// to the menu.
    /// </summary>
    internal const int TabBackingExtension = 16;
    /// <summary>
    /// Extra height added above the menu for DialogueChrome.
    /// </summary>
    internal const int TabChromeExtension = 64;

    /// <summary>
    /// Spans the menu's width and starts TabChromeExtension pixels above it, and is that much
    /// taller, so the menu sits at its bottom.
    /// </summary>
    internal FishAlmanacRect DialogueChrome => new(
        Menu.X,
        Menu.Y - TabChromeExtension,
        Menu.Width,
        Menu.Height + TabChromeExtension);

    /// <summary>
    /// Inputs below 1 are raised to 1, so zero or negative sizes still yield regions. For example,
    /// a 1920x1080 viewport gives a 1280x900 menu at (320, 90). With 48 and 64 pixel insets, that
    /// leaves a 1184x772 content area at (368, 154).
    /// </summary>
    internal static FishAlmanacLayout Create(
        int viewportWidth,
        int viewportHeight,
        int lineHeight,
        int tabCount)
    {
        viewportWidth = System.Math.Max(1, viewportWidth);
        viewportHeight = System.Math.Max(1, viewportHeight);
        lineHeight = System.Math.Max(1, lineHeight);
        tabCount = System.Math.Max(1, tabCount);

        // Margins are capped at half the viewport minus one, so a tiny viewport keeps at least one
        // pixel of width and height.
        int horizontalMargin = System.Math.Min(
            12,
            System.Math.Max(0, (viewportWidth - 1) / 2));
        int verticalMargin = System.Math.Min(
            4,
            System.Math.Max(0, (viewportHeight - 1) / 2));
        int width = System.Math.Max(1, System.Math.Min(1_280, viewportWidth - horizontalMargin * 2));
        int height = System.Math.Max(1, System.Math.Min(900, viewportHeight - verticalMargin * 2));
        var menu = new FishAlmanacRect(
            (viewportWidth - width) / 2,
            (viewportHeight - height) / 2,
            width,
            height);

        // The outer inset is one eighth of the menu size, kept between 4 and 48 pixels across and
        // between 4 and 64 pixels down.
        int outerHorizontal = System.Math.Min(48, System.Math.Max(4, (menu.Width - 1) / 8));
        int outerVertical = System.Math.Min(64, System.Math.Max(4, (menu.Height - 1) / 8));
        FishAlmanacRect content = Inset(menu, outerHorizontal, outerVertical);

        int tabHeight = lineHeight * 2;
        int tabsY = content.Y;
        // Tabs are two lines plus 4 pixels tall, but never taller than the content area below
        // their top.
        int tabsHeight = System.Math.Min(tabHeight + 4, System.Math.Max(1, content.Bottom - tabsY));
        var tabs = new FishAlmanacRect(content.X, tabsY, content.Width, tabsHeight);
        // Each edge is clamped to the menu before the width and height are taken, so the backdrop
        // never leaves the menu. It extends 6 pixels below the tabs.
        var tabBackdrop = new FishAlmanacRect(
            System.Math.Max(menu.X, content.X - TabBackingExtension),
            System.Math.Max(menu.Y, tabs.Y - TabBackingExtension),
            System.Math.Min(menu.Right, content.Right + TabBackingExtension)
                - System.Math.Max(menu.X, content.X - TabBackingExtension),
            System.Math.Min(menu.Bottom, tabs.Bottom + 6)
                - System.Math.Max(menu.Y, tabs.Y - TabBackingExtension));
        // Each later top edge is clamped to one pixel above the content bottom, so every band
        // starts inside the content area however short it is.
        int separatorY = System.Math.Min(content.Bottom - 1, tabs.Bottom + 4);
        var separator = new FishAlmanacRect(
            content.X,
            separatorY,
            content.Width,
            System.Math.Max(1, System.Math.Min(4, content.Bottom - separatorY)));

        int bodyY = System.Math.Min(content.Bottom - 1, separator.Bottom + 6);
        int bodyBottom = System.Math.Max(bodyY + 1, content.Bottom - 4);
        var body = new FishAlmanacRect(content.X, bodyY, content.Width, System.Math.Max(1, bodyBottom - bodyY));

        // The list gets 36% of the content width, kept between 220 and 430 pixels. It is then
        // capped so that the details share plus a 24 pixel gap still fit. With 1184 pixels of
        // content: 426 preferred, 420 reserved, 740 allowed, so the list is 426 wide. The upper
        // bound is at least 1, which keeps Math.Clamp's minimum no larger than its maximum.
        int preferredList = System.Math.Clamp((int)(content.Width * 0.36f), 220, 430);
        int detailAndGap = System.Math.Min(420, System.Math.Max(1, content.Width / 2));
        int listWidth = System.Math.Clamp(preferredList, 1, System.Math.Max(1, content.Width - detailAndGap - 24));
        var list = new FishAlmanacRect(body.X, body.Y, listWidth, body.Height);
        int listHeaderHeight = tabHeight + 4;
        // The header keeps at least one row of the list free for the content area.
        int listHeaderHeightWithinBorder = System.Math.Min(
            listHeaderHeight,
            System.Math.Max(1, list.Height - 1));
        var listHeader = new FishAlmanacRect(list.X, list.Y, list.Width, listHeaderHeightWithinBorder);
        int listContentY = System.Math.Min(list.Bottom - 1, listHeader.Bottom + 2);
        var listContent = new FishAlmanacRect(
            list.X,
            listContentY,
            list.Width,
            System.Math.Max(1, list.Bottom - listContentY));

        // The divider sits 8 pixels right of the list, and the details start 14 pixels further on.
        // Both are clamped inside the body.
        int dividerX = System.Math.Min(body.Right - 1, list.Right + 8);
        int detailX = System.Math.Min(body.Right - 1, dividerX + 14);
        var details = new FishAlmanacRect(detailX, body.Y, System.Math.Max(1, body.Right - detailX), body.Height);
        // The details header is at least 52 pixels tall, and always leaves 5 pixels of the details
        // area below it.
        int detailHeaderHeight = System.Math.Min(
            System.Math.Max(52, tabHeight + 4),
            System.Math.Max(1, details.Height - 5));
        var detailHeader = new FishAlmanacRect(details.X, details.Y, details.Width, detailHeaderHeight);
        int detailContentY = System.Math.Min(details.Bottom - 1, detailHeader.Bottom + 4);
        var detailContent = new FishAlmanacRect(
            details.X,
            detailContentY,
            details.Width,
            System.Math.Max(1, details.Bottom - detailContentY));

        // Integer division leaves a remainder, and the last tab runs to the right edge to absorb
        // it. A width of 1184 split into 3 tabs gives widths of 394, 394 and 396.
        int tabWidth = System.Math.Max(1, tabs.Width / tabCount);
        var tabBounds = new List<FishAlmanacRect>(tabCount);
        for (int index = 0; index < tabCount; index++)
        {
            int left = tabs.X + index * tabWidth;
            int right = index + 1 == tabCount
                ? tabs.Right
                : System.Math.Min(tabs.Right, left + tabWidth);
            tabBounds.Add(new FishAlmanacRect(left, tabs.Y, System.Math.Max(1, right - left), tabs.Height));
        }

        // Rows use the unclamped header height, and visible rows round down with a minimum of one.
        int rowHeight = listHeaderHeight;
        int visibleRows = System.Math.Max(1, listContent.Height / rowHeight);
        return new FishAlmanacLayout(
            menu,
            content,
            tabBackdrop,
            tabs,
            tabBounds,
            separator,
            body,
            list,
            listHeader,
            listContent,
            details,
            detailHeader,
            detailContent,
            dividerX,
            lineHeight,
            rowHeight,
            visibleRows);
    }

    /// <summary>
    /// Returns false if any region is empty, escapes its parent, overlaps a neighbour in the same
    /// stack, or is too small for the line height. It also fails if any tab leaves the tab strip.
    /// </summary>
    internal bool IsContainedAndNonOverlapping()
    {
        if (Menu.Width <= 0
            || Menu.Height <= 0
            || Content.Width <= 0
            || Content.Height <= 0
            || !DialogueChrome.Contains(Menu)
            || DialogueChrome.Bottom != Menu.Bottom
            || !Menu.Contains(Content)
            || !Menu.Contains(TabBackdrop)
            || !TabBackdrop.Contains(Tabs)
            || !Content.Contains(Tabs)
            || !Content.Contains(Separator)
            || !Content.Contains(Body)
            || !Body.Contains(List)
            || !List.Contains(ListHeader)
            || !List.Contains(ListContent)
            || !Body.Contains(Details)
            || !Details.Contains(DetailHeader)
            || !Details.Contains(DetailContent)
            || Tabs.Intersects(Separator)
            || Separator.Intersects(Body)
            || ListHeader.Intersects(ListContent)
            || List.Intersects(Details)
            || DetailHeader.Intersects(DetailContent)
            || VisibleRows < 1
            || RowHeight < LineHeight * 2
            || Tabs.Height < LineHeight * 2
            || Body.Height < RowHeight
            || ListContent.Height < RowHeight
        )
        {
            return false;
        }

        // Each tab must lie within the tab strip.
        if (TabBounds.Count == 0 || System.Linq.Enumerable.Any(TabBounds, bounds => !Tabs.Contains(bounds)))
        {
            return false;
        }

        // Zipping with the list shifted by one pairs each tab with its successor. A single tab
        // yields no pairs, so All returns true.
        return System.Linq.Enumerable.All(
            System.Linq.Enumerable.Zip(
                TabBounds,
                System.Linq.Enumerable.Skip(TabBounds, 1),
                (left, right) => !left.Intersects(right)),
            static value => value);
    }

    /// <summary>
    /// Each inset is capped at half the size minus one, so at least one pixel remains. For example,
    /// a 5-wide source inset by 48 becomes 2 per side and 1 wide.
    /// </summary>
    private static FishAlmanacRect Inset(
        FishAlmanacRect source,
        int horizontal,
        int vertical)
    {
        horizontal = System.Math.Min(horizontal, System.Math.Max(0, (source.Width - 1) / 2));
        vertical = System.Math.Min(vertical, System.Math.Max(0, (source.Height - 1) / 2));
        return new FishAlmanacRect(
            source.X + horizontal,
            source.Y + vertical,
            System.Math.Max(1, source.Width - horizontal * 2),
            System.Math.Max(1, source.Height - vertical * 2));
    }
}
