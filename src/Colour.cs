/*
 * Holds an RGBA colour as four byte channels, with preset opaque colours. Because the constructor
 * is private, instances come from FromRGBA, the presets or default. Equality compares all four
 * channels.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    [System.Serializable]
    public struct Colour : System.IEquatable<Colour>
    {
        /// <summary>
        /// Every preset has alpha 255, whereas default(Colour) has every channel 0 and so differs
        /// from Black.
        /// </summary>
        public static readonly Colour White = new Colour(255, 255, 255, 255);
        public static readonly Colour Black = new Colour(0, 0, 0, 255);
        public static readonly Colour Green = new Colour(0, 255, 0, 255);
        public static readonly Colour Blue = new Colour(0, 0, 255, 255);
        public static readonly Colour Red = new Colour(255, 0, 0, 255);
        public static readonly Colour Yellow = new Colour(255, 255, 0, 255);
        public static readonly Colour Cyan = new Colour(0, 255, 255, 255);
        
        [PropertyMetadata(true, "R", "RGBA", "Red channel")]
        public byte R;
        
        [PropertyMetadata(true, "G", "RGBA", "Green channel")]
        public byte G;
        
        [PropertyMetadata(true, "B", "RGBA", "Blue channel")]
        public byte B;
        
        [PropertyMetadata(true, "A", "RGBA", "Alpha channel")]
        public byte A;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Colour(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// Public route for arbitrary channel values; each argument must already be a byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Colour FromRGBA(byte r, byte g, byte b, byte a)
        {
            return new Colour(r, g, b, a);
        }
        
        /// <summary>
        /// Red prints as "RGBA(255, 0, 0, 255)".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString() => $"RGBA({R}, {G}, {B}, {A})";
        /// <summary>
        /// System.HashCode.Combine is seeded per process, so these hashes differ between runs and
        /// should not be persisted.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode() => System.HashCode.Combine(R, G, B, A);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj) => obj is Colour other && this == other;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Colour other) => this == other;

        /// <summary>
        /// Equal only when all four channels match; != is written as the direct negation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Colour x, Colour y) => (x.R == y.R && x.G == y.G && x.B == y.B && x.A == y.A);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Colour x, Colour y) => (x.R != y.R || x.G != y.G || x.B != y.B || x.A != y.A);
    }
}
