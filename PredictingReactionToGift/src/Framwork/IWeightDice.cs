namespace Framwork
{
    /// <summary>
    /// An object with its weight, for WeightDice.
    /// </summary>
    public interface IWeightDice<T> where T : class
    {
        T GetValue();
        float GetWeight();
    }
}
