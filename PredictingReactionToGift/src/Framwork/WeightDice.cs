using System.Collections.Generic;

namespace Framwork
{
    /// <summary>
    /// Picks objects at random with probability proportional to their weights. The running total
    /// m_max is kept equal to the sum of stored weights, through adding, replacing and removing.
    /// Null objects and weights of zero or less are ignored.
    /// </summary>
    public class WeightDice<T> where T : class
    {
        private Dictionary<T, float> m_objects = new Dictionary<T, float>();
        private float m_max = 0;

        public int Count { get { return m_objects.Count; } }

        public WeightDice() { }

        public WeightDice(IEnumerable<IWeightDice<T>> list)
        {
            Add(list);
        }

        public static T Cast(IEnumerable<IWeightDice<T>> list)
        {
            return new WeightDice<T>(list).Cast();
        }

        public void Add(T obj, float weight)
        {
            if (obj == null || weight <= 0)
                return;

            // Adding an object again replaces its weight in the total too.
            if (m_objects.TryGetValue(obj, out float old))
                m_max -= old;
            m_objects[obj] = weight;
            m_max += weight;
        }

        public void Add(IWeightDice<T> obj)
        {
            Add(obj.GetValue(), obj.GetWeight());
        }

        /// <summary>
        /// obj must be present; the dictionary indexer throws otherwise.
        /// </summary>
        public void Remove(T obj)
        {
            m_max -= m_objects[obj];
            m_objects.Remove(obj);
        }

        public void Add(IEnumerable<IWeightDice<T>> list)
        {
            foreach (var item in list)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Rolls val in [0, m_max) and walks cumulative weights in dictionary order. With A=1 and
        /// B=3 (total 4), a roll of 2.5 passes A's total of 1 and lands on B at 4. An empty dice
        /// returns null.
        /// </summary>
        public T Cast()
        {
            float val = Mathf.RandomValue * m_max;
            float thisVal = 0;
            foreach (var pair in m_objects)
            {
                thisVal += pair.Value;
                if (val <= thisVal)
                    return pair.Key;
            }
            return null;
        }

        public T CastAndRemove()
        {
            T val = Cast();
            if (val != null)
            { 
                Remove(val); 
            }
            return val;
        }

    }
}
