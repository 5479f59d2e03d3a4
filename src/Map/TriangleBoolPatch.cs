using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pathfinding;
using Carbon.Core.Numerics.Q64;
using ProtoBuf;
using Math = Carbon.Core.Numerics.Q64.Math;

namespace Carbon.Core.Map
{
    public class TriangleBoolPatchHelper
    {
        public const uint kAllFreeOpenBoolFlag = 0b0000;
        public const uint kMinCornerOpenBoolFlag = 0b1100;
        public const uint kMinMaxCornerOpenBoolFlag = 0b1010;
        public const uint kMaxMinCornerOpenBoolFlag = 0b0101;
        public const uint kMaxCornerOpenBoolFlag = 0b0011;
        public const uint kAllBlocked = 0b1111;

        /// <summary>
        /// Semantically convert between two approaches. 
        /// Should not be used in general, it should only be used in cleanup tasks such as when saving data from the unity editor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GridCellTriangle ConvertTriangleBoolPatch(BoolArray32 cellData)
        {
            return GridCellTriangle.Create(cellData.ToUInt64());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TriangleBoolPatch.Triangles ConvertGridTriangleToTriangeBoolPatch(GridCellTriangle.GridTriangleID triangleID)
        {
            switch (triangleID)
            {
                case GridCellTriangle.GridTriangleID.Left:
                    return TriangleBoolPatch.Triangles.TriangleLeft;
                case GridCellTriangle.GridTriangleID.Right:
                    return TriangleBoolPatch.Triangles.TriangleRight;
                case GridCellTriangle.GridTriangleID.Top:
                    return TriangleBoolPatch.Triangles.TriangleTop;
                case GridCellTriangle.GridTriangleID.Bottom :
                    return TriangleBoolPatch.Triangles.TriangleBottom;
            }

            return TriangleBoolPatch.Triangles.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BoolArray32 CombineTriangles(BoolArray32 tri1, BoolArray32 tri2, BoolArray32 tri3 = new BoolArray32())
        {
            return tri1 |  tri2 | tri3;
        }
    }

    public static class GridCellTriangleExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BoolArray32 ToBoolArray32(this GridCellTriangle gridTriangle)
        {
            BoolArray32 v = new BoolArray32((uint)gridTriangle);
            return v;
        }
    }

    public static class BoolArray32Extensions
    {
        private const ulong kHorizHourglassMask = 0b1001;
        private const ulong kVertHourglassMask  = 0b0110;

        /// <summary>
        /// Fixes a GridCellTriangleCorrupt Bools array, making sure it is a valid GridCellTriangle
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BoolArray32 MakeValidGridCellTriangle(this BoolArray32 boolArray)
        {
            ulong mask = boolArray.ToUInt64();
            if((mask & kHorizHourglassMask) == kHorizHourglassMask)
            {
                boolArray.Set(true, 0);
            }
            else if((mask & kVertHourglassMask) == kVertHourglassMask)
            {
                boolArray.Set(true, 1);
            }

            return boolArray;
        }
    }

    /// <summary>
    /// Simple two-dimensional generic patch. Dimensions must be a power of two.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    [ProtoInclude(100, typeof(TrianglePatchBase<bool>))]
    [ProtoInclude(101, typeof(TrianglePatchBase<byte>))]
    public abstract class PatchBase<TEval>: IMapFunction<TEval>
    {
        [ProtoMember(1)]
        public readonly int Width;
        [ProtoMember(2)]
        public readonly int Height;

        protected const int kCoordBits = 16; // 16 total coord bits. 8 integral, 8 fractional.
        protected const int kCoordFractionalBits = 8;
        protected const int kCoordFractionOne = 1 << kCoordFractionalBits; // 8th bits.
        protected const int kCoordFractionShift = 24;
        protected static readonly Real kMaxCoord = ((1 << kCoordFractionalBits) - 1);

        public abstract TEval Evaluate(Real x, Real y);
        internal abstract TEval Evaluate(int xi, int xf, int yi, int yf);
        
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public virtual TEval Evaluate(Vector2 p)
        {
            return Evaluate(p.X, p.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        internal static void RealToCoord(Real x, out int integer, out int fraction)
        {
            integer = (int)Math.Floor(x);
            fraction = (int)((x.RawValue & Real.kFractionMask) >> kCoordFractionShift);
        }
    }

    public class Patchwork<TPatch, T> : IMapFunction<T> where TPatch : PatchBase<T>
    {
        public delegate TPatch PatchCreator(int patchwidth, int patchheight);

        private readonly TPatch[]   mPatches;
        private readonly int        mWidth;
        private readonly int        mHeight;
        private readonly int        mPatchSize;
        private readonly int        mPatchSizeLog2;
        private readonly int        mPatchSizeMask;

        public Patchwork(int dimWidth, int dimHeight, PatchCreator patchCreator)
        {
            this.mWidth              = dimWidth;
            this.mHeight             = dimHeight;
            AssertHelper.Assert(this.mWidth >= 0, "Specified width {0} not Positive Number [ >=0 ]", true, this.mWidth);
            AssertHelper.Assert(this.mHeight >= 0, "Specified height {0} not Positive Number [ >=0 ]", true, this.mHeight);
            AssertHelper.Assert((this.mWidth & 1) == 0 || (this.mWidth == 1), "Specified width {0} not Power-Of-Two", true, this.mWidth);
            AssertHelper.Assert((this.mHeight & 1) == 0 || (this.mHeight == 1), "Specified height {0} not Power-Of-Two", true, this.mHeight);
            this.mPatchSize          = Math.Max(2, Math.Min(this.mWidth, this.mHeight));
            this.mPatchSizeLog2      = (int)Math.Log2(this.mPatchSize);
            this.mPatchSizeMask      = this.mPatchSize - 1;
            int tilesPerRow          = this.mWidth / this.mPatchSize;
            int tilesPerColumn       = this.mHeight / this.mPatchSize;

            mPatches = new TPatch[tilesPerRow * tilesPerColumn];

            for (int y = 0; y < tilesPerColumn; y++)
            {
                for (int x = 0; x < tilesPerRow; x++)
                {
                    mPatches[y * tilesPerRow + x] = patchCreator(mPatchSize, mPatchSize);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Evaluate(Vector2 p)
        {
            return Evaluate(p.X, p.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Evaluate(Real x, Real y)
        {
            int tilesPerRow    = mWidth / mPatchSize;
            int tilesPerColumn = mHeight / mPatchSize;
            var patchx = (int)Math.Floor(x) >> mPatchSizeLog2;
            var patchy = (int)Math.Floor(y) >> mPatchSizeLog2;

            patchx %= tilesPerRow;
            patchy %= tilesPerColumn;

            int patchIndex = patchy * tilesPerRow + patchx;
            AssertHelper.Assert(patchIndex < mPatches.Length, "Patch index {0} > {1}", true, patchIndex, mPatches.Length);
            return mPatches[patchIndex].Evaluate(x, y);
        }
    }

    /// <summary>
    /// Simple two-dimensional triangle-based patch of flags, one value per triangle of a cell. Dimensions must be a power of two.
    /// </summary>
    public sealed class TriangleFlagsPatch<TFlags> : GenericTrianglePatch<TFlags, TFlags> where TFlags : struct, IConvertible, IComparable, IFormattable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
	    public new static TriangleFlagsPatch<TFlags> Create(int width, int height)
        {
            return CreateHelper<TriangleFlagsPatch<TFlags>>(width, height);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
	    protected override TFlags ConvertToEval(TFlags triangle)
        {
            return triangle;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
	    protected override TFlags ConvertToStorage(TFlags value)
        {
            return value;
        }
    }

    /// <summary>
    /// Simple two-dimensional triangle-based patch of values. Dimensions must be a power of two.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public sealed class TriangleValuePatch<TValue> : GenericTrianglePatch<TValue, TValue>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
	    public new static TriangleValuePatch<TValue> Create(int width, int height)
        {
            return CreateHelper<TriangleValuePatch<TValue>>(width, height);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
	    protected override TValue ConvertToEval(TValue triangle)
        {
            return triangle;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
	    protected override TValue ConvertToStorage(TValue value)
        {
            return value;
        }
    }

    /// <summary>
    /// Simple two-dimensional triangle-based patch of booleans, giving a total of 4 locations (quadrants, where two triangles in top, bottom, left, and right are stored). Dimensions must be a power of two. 
    /// The corners are then stored 4 bits per 2x2 cell. This makes performing intersection tests at the corner flexible and much easier, along with testing side
    /// Please stick to using triangle based grids for greater performance even if memory usage stays the same
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class TriangleBoolPatch : TrianglePatchBase<bool>, IRawData<BoolArray32>
    {
        [Flags]
        public enum Triangles : uint
        {
            None                 = 0b0000,

            TriangleLeft         = 0b0001,
            TriangleBottom       = 0b0010,
            TriangleTop          = 0b0100,
            TriangleRight        = 0b1000,
            All                  = 0b1111,

            BottomLeftCorner     = TriangleBottom  | TriangleLeft,
            BottomRightCorner    = TriangleBottom  | TriangleRight,
            TopLeftCorner        = TriangleTop     | TriangleLeft,
            TopRightCorner       = TriangleTop     | TriangleRight,
        }

        private BoolArray32[] mCells;

        /// <summary>
        /// Create an instance with given dimensions
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
	    public static TriangleBoolPatch Create(int width, int height)
        {
            return CreateHelper<TriangleBoolPatch>(width, height);
        }

        /// <summary>
        /// Gamedev and serialize format data. Range 0 -> (Rows-1) , 0 -> (Columns-1). 32 bit values, the first 4 bits being used only.
        /// </summary>
        [ProtoMember(1, IsPacked = true, OverwriteList = true )] private uint[] SerializeCells
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                uint[] transform = new uint[mCells.Length];
                int cachedCellIndex = 0;
                for (int i = 0; i < mCells.Length; ++i)
                {
                    transform[cachedCellIndex++] = mCells[i].ToUInt32();
                }

                return transform;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mCells = new BoolArray32[value.Length];
                int cachedCellIndex = 0;
                for (int i = 0; i < mCells.Length; ++i)
                {
                    mCells[cachedCellIndex] = new BoolArray32(value[i]);
                    mCells[cachedCellIndex] &= 0b1111;
                    mCells[cachedCellIndex] = mCells[cachedCellIndex].MakeValidGridCellTriangle();
                    cachedCellIndex += 1;
                }
            }
        }

        /// <summary>
        /// The dimension is set for full-size triangles e.g. using indices xi,yi (not xf,yf)
        /// </summary>
        public BoolArray32 this[int xi, int yi]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Wrap it to dimensions.
                xi = (xi >= 0 ? xi : Width+xi) % Width;
                yi = (yi >= 0 ? yi : Height+yi) % Height;
                return mCells[xi * Height + yi];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Wrap it to dimensions.
                xi = (xi >= 0 ? xi : Width+xi) % Width;
                yi = (yi >= 0 ? yi : Height+yi) % Height;
                mCells[xi * Height + yi] = value;
            }
        }

        /// <summary>
        /// The dimension is set for full-size triangles e.g. using indices xi,yi (not xf,yf)
        /// </summary>
        public bool this[int xi, int yi, int tri]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Wrap it to dimensions.
                xi = (xi >= 0 ? xi : Width+xi) % Width;
                yi = (yi >= 0 ? yi : Height+yi) % Height;
                return mCells[xi * Height + yi].Test(tri);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Wrap it to dimensions.
                xi = (xi >= 0 ? xi : Width+xi) % Width;
                yi = (yi >= 0 ? yi : Height+yi) % Height;
                mCells[xi * Height + yi].Set(value, tri);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(int xi, int yi, Triangles triangles)
        {
            mCells[xi * Height + yi] = new BoolArray32( (uint)triangles);
        }

        /// <summary>
        /// The dimension is set for full-size triangles e.g. using indices xi,yi (not xf,yf)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Test(int xi, int yi, Triangles triangles)
        {
            uint wantedTriangles = (uint)(triangles);
            return mCells[xi * Height + yi].All(wantedTriangles);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] 
        internal override bool Evaluate(int xi, int xf, int yi, int yf)
        {
            // Is in the triangle dictated by the boolean array of the triangles of the grid cell.
            switch (GetTriangleIndex(xf, yf))
            {
                case 2: return this[xi, yi].All((uint)Triangles.TriangleTop);
                case 0: return this[xi, yi].All((uint)Triangles.TriangleBottom);
                case 1: return this[xi, yi].All((uint)Triangles.TriangleRight);
                case 3: return this[xi, yi].All((uint)Triangles.TriangleLeft);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        BoolArray32[] IRawData<BoolArray32>.GetRawData()
        {
            return mCells;
        }
    }

    /// <summary>
    /// A triangle-tessellated patch, supporting 4 triangles and a wide range of value types.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    [ProtoInclude(200, typeof(TriangleBoolPatch))]
    [ProtoInclude(201, typeof(GenericTrianglePatch<byte, byte>))]
    public abstract class TrianglePatchBase<TEval> : PatchBase<TEval>
    {
        public const int kTrianglesPerCell = 4;
        
        // Converts the given world coordinates to cell indices and fractional coordinates within the cell.
        [MethodImpl(MethodImplOptions.NoInlining)] 
        public override TEval Evaluate(Real x, Real y)
        {
            Real wrappedX = x % Width;
            Real wrappedY = y % Height;
            int xi, xf, yi, yf;
            RealToCoord(wrappedX, out xi, out xf);
            RealToCoord(wrappedY, out yi, out yf);
            return Evaluate(xi, xf, yi, yf);
        }

        /// <summary>
        /// Gets the triangle index (0 to 3: bottom, right, top, left) of the given fractional cell coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] 
        protected int GetTriangleIndex(int xf, int yf)
        {
            int u = xf - kCoordFractionOne / 2;
            int v = yf - kCoordFractionOne / 2;
            int w = -1 - v; // Avoids negative progression at diagonals.
            return (u > v && u > w) ? 1 
                 : (u <= v && u <= w) ? 3 
                 : (v <= w ? 0 : 2);
        }
    }
}
