/*
 * Fixed Unity layer numbers for ship parts, asteroids and four allegiances, with matching
 * single-bit masks and helpers that map an allegiance index from 0 to 3 to its layer, its mask or
 * the combined mask of the other allegiances.
 */
using System;

namespace ShipBuilder {
    public static class Layers {
        public const int ShipParts = 8;
        public const int Asteroids = 12;
        public const int Allegiance0 = 28;
        public const int Allegiance1 = 29;
        public const int Allegiance2 = 30;
        public const int Allegiance3 = 31;

        /// <summary>
        /// Each mask sets one bit at its layer index; ShipParts 8 gives 1 &lt;&lt; 8 = 256.
        /// </summary>
        public const int ShipPartsMask = 1 << ShipParts;
        public const int AsteroidsMask = 1 << Asteroids;
        public const int Allegiance0Mask = 1 << Allegiance0;
        public const int Allegiance1Mask = 1 << Allegiance1;
        public const int Allegiance2Mask = 1 << Allegiance2;
        /// <summary>
        /// Layer 31 is the sign bit, so this int mask is negative, though it still works as a
        /// bitmask.
        /// </summary>
        public const int Allegiance3Mask = 1 << Allegiance3;
        public const int AllAllegiancesMask = Allegiance0Mask | Allegiance1Mask | Allegiance2Mask | Allegiance3Mask;

        public static int GetAllegianceLayer(int allegiance) {
            switch (allegiance) {
                case 0: return Allegiance0;
                case 1: return Allegiance1;
                case 2: return Allegiance2;
                case 3: return Allegiance3;
                // Any index outside 0 to 3 throws instead of mapping to a layer.
                default: throw new NotSupportedException("Allegiance " + allegiance + " is not supported.");
            }
        }

        public static int GetAllegianceMask(int allegiance) {
            switch (allegiance) {
                case 0: return Allegiance0Mask;
                case 1: return Allegiance1Mask;
                case 2: return Allegiance2Mask;
                case 3: return Allegiance3Mask;
                default: throw new NotSupportedException("Allegiance " + allegiance + " is not supported.");
            }
        }

        public static int GetEnemyMask(int allegiance) {
            // Clears the allegiance's own bit from the combined mask; allegiance 1 leaves bits 28,
            // 30 and 31. Ship part and asteroid layers are never included.
            return AllAllegiancesMask & ~GetAllegianceMask(allegiance);
        }
    }
}
