/*
 * Shuffles an array in place, using a new Random instance on each call.
 */
using System;

namespace Shared.Utility
{
    public static class Randomizer
    {
        public static void Randomize<T>(T[] items)
        {
            // Based on the Fisher-Yates shuffle algorithm found here: https://stackoverflow.com/a/1262619
            var n = items.Length;

            var rng = new Random();
            while (n > 1)
            {
                n--;
                // k is drawn from 0 to n inclusive, so an element can stay where it is. For a
                // length of 3, n goes 2 then 1.
                var k = rng.Next(n + 1);
                var value = items[k];
                items[k] = items[n];
                items[n] = value;
            }
        }
    }
}
