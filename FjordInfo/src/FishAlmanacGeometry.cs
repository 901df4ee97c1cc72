/*
 * Computes integer rectangles for two widgets: a list row split into icon, label, checkbox and
 * count zones, and a folder tab built from a body, a raised cap and a bottom accent. Each Create
 * derives its parts from one bounding rectangle, and the matching Fits checks that every part
 * stays inside that rectangle and that the parts keep their required spacing or overlap.
 */
using System;

namespace FjordInfo;

internal readonly record struct FishAlmanacListRowGeometry(
    FishAlmanacRect Icon,
    FishAlmanacRect Label,
    FishAlmanacRect Checkbox,
    FishAlmanacRect Count)
{
    internal const int NativeCheckboxSize = 36;

    internal static FishAlmanacListRowGeometry Create(FishAlmanacRect row, int measuredCountWidth)
    {
        // The icon is the row height minus 8, capped at 48 and at least 1, then centred
        // vertically. For example, a height of 40 gives a 32-pixel icon at Y+4.
        int iconSize = Math.Min(48, Math.Max(1, row.Height - 8));
        var icon = new FishAlmanacRect(row.X + 6, row.Y + (row.Height - iconSize) / 2, iconSize, iconSize);

        int checkboxSize = Math.Min(NativeCheckboxSize, Math.Max(1, row.Height - 8));
        // Measured width plus 2, kept between 20 and a third of the row. For example, 30 in a
        // 300-wide row gives 32.
        int countZoneWidth = Math.Clamp(measuredCountWidth + 2, 20, Math.Max(20, row.Width / 3));
        // Zones are laid out from the right: count 4 in from the edge, then the checkbox 4 to its
        // left.
        var count = new FishAlmanacRect(row.Right - countZoneWidth - 4, row.Y, countZoneWidth, row.Height);
        var checkbox = new FishAlmanacRect(
            count.X - checkboxSize - 4,
            row.Y + (row.Height - checkboxSize) / 2,
            checkboxSize,
            checkboxSize);

        int labelX = icon.Right + 8;
        // The label fills the gap up to the checkbox. Its width never drops below 1, so a cramped
        // row can overlap, which Fits then reports.
        var label = new FishAlmanacRect(
            labelX,
            row.Y,
            Math.Max(1, checkbox.X - labelX - 6),
            row.Height);

        return new FishAlmanacListRowGeometry(icon, label, checkbox, count);
    }

    internal bool Fits(FishAlmanacRect row)
    {
        // Only neighbouring zones are tested for overlap.
        return row.Contains(Icon)
            && row.Contains(Label)
            && row.Contains(Checkbox)
            && row.Contains(Count)
            && !Icon.Intersects(Label)
            && !Label.Intersects(Checkbox)
            && !Checkbox.Intersects(Count);
    }
}

internal readonly record struct FishAlmanacFolderTabGeometry(
    FishAlmanacRect Body,
    FishAlmanacRect Cap,
    FishAlmanacRect Accent)
{
    internal static FishAlmanacFolderTabGeometry Create(FishAlmanacRect bounds, bool active)
    {
        // The side inset shrinks for very narrow bounds so the body width stays positive.
        int bodyInset = Math.Min(2, Math.Max(0, (bounds.Width - 1) / 2));
        int bodyWidth = Math.Max(1, bounds.Width - bodyInset * 2);
        // For example, a height of 50 gives a cap of 10, so the body starts 10 below the top.
        int capHeight = Math.Clamp(bounds.Height / 5, 6, 12);
        int bodyTop = Math.Min(bounds.Bottom - 1, bounds.Y + capHeight);
        var body = new FishAlmanacRect(
            bounds.X + bodyInset,
            bodyTop,
            bodyWidth,
            Math.Max(1, bounds.Bottom - bodyTop));

        int capInset = Math.Min(8, Math.Max(0, (bodyWidth - 1) / 4));
        // For example, a body width of 100 gives an inset of 8 and a cap width of 58.
        int capWidth = Math.Max(1, Math.Min(bodyWidth - capInset, Math.Max(1, (int)Math.Round(bodyWidth * 0.58))));
        // Inactive tabs drop the cap by up to 4. The cap then extends one row into the body, which
        // Fits requires.
        int capTop = bounds.Y + (active ? 0 : Math.Min(4, Math.Max(0, capHeight - 1)));
        var cap = new FishAlmanacRect(
            body.X + capInset,
            capTop,
            capWidth,
            Math.Max(1, bodyTop - capTop + 1));

        int accentHeight = Math.Min(active ? 5 : 3, body.Height);
        var accent = new FishAlmanacRect(
            body.X + 2,
            body.Bottom - accentHeight,
            Math.Max(1, body.Width - 4),
            accentHeight);
        return new FishAlmanacFolderTabGeometry(body, cap, accent);
    }

    internal bool Fits(FishAlmanacRect bounds)
    {
        return bounds.Contains(Body)
            && bounds.Contains(Cap)
            && bounds.Contains(Accent)
            && Cap.Width < Body.Width
            && Cap.Bottom > Body.Y;
    }
}
