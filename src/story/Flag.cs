/*
 * Serializable story flag that pairs an unlocked state with an integer value.
 */
using System;
namespace story
{
    [Serializable]
    public class Flag
    {
        public bool unlocked;
        public int value;
    }
}
