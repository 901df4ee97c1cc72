/*
 * Five gift reactions, numbered Love 0 through Hate 4.
 */
using StardewValley;

namespace Framwork
{
    public enum GiftTaste
    {
        Love = 0,
        Like = 1,
        Natural = 2,
        Dislike = 3,
        Hate = 4,
    }
}
