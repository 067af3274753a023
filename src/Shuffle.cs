using System.Collections.Generic;

namespace QuickTools
{
    /// <summary>
    /// Shuffles for the rules stepper.
    /// </summary>
    public class Shuffle
    {
        /// <summary>
        /// Returns a new list holding the same items in random order (Fisher-Yates).
        /// </summary>
        public List<int> ShuffleList(List<int> list)
        {
            var shuffled = new List<int>(list);
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                int t = shuffled[i]; shuffled[i] = shuffled[j]; shuffled[j] = t;
            }
            return shuffled;
        }
    }
}
