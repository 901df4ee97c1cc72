// Stand-in for the game's net fields (Netcode) and map types (xTile): plain values.
namespace Netcode
{
    /// <summary>
    /// Value is a plain field here; the game's net fields also raise change events and sync the
    /// value between players.
    /// </summary>
    public class NetField<T> { public T Value = default!; }
    public class NetBool : NetField<bool> { }
    public class NetInt : NetField<int> { }
    public class NetString : NetField<string> { }
    public class NetRef<T> : NetField<T> where T : class { }
    public class NetRectangle : NetField<Microsoft.Xna.Framework.Rectangle> { }

    public class NetStringIntArrayDictionary : Dictionary<string, int[]>
    {
        public IEnumerable<KeyValuePair<string, int[]>> Pairs => this;
    }
}

namespace xTile
{
    public class Map
    {
        public Map(int width, int height) { Layers = [new Layers.Layer(width, height)]; }
        public IList<Layers.Layer> Layers { get; }
    }
}

namespace xTile.Layers
{
    public class Layer
    {
        public Layer(int width, int height) { LayerWidth = width; LayerHeight = height; }
        public int LayerWidth { get; }
        public int LayerHeight { get; }
    }
}

namespace xTile.Dimensions
{
    public record struct Rectangle(int X, int Y, int Width, int Height);
}
