/*
 * Subclasses DebugDraw with a recorder that logs partial-tick boundaries and a summary of each
 * draw context when its scope ends. The test nests a scoped context inside a partial-tick context,
 * draws a line and a circle, and then checks the geometry, colours and thread id. It finally
 * checks that the log shows the context closing between the partial tick's begin and end.
 */
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Core.Tests.Runtime
{
    public class DebugDrawTests
    {
        private sealed class RecordingDraw : DebugDraw
        {
            public readonly List<string> Log = new List<string>();

            /// <summary>
            /// Logs space, opacity, lifetime, vertex count and first colour in hex, so one string
            /// captures what the context held when it ended.
            /// </summary>
            public override void InternalOnEndContextScope(DebugDrawContext context) =>
                Log.Add($"end {context.CoordSpace} {context.Opacity} {context.SecondsToLive} {context.Vertices.Count} {context.Colors[0]:X}");

            public override void BeginTick() { }
            public override void EndTick() { }
            public override void Present() { }
            public override void BeginPartialTick() => Log.Add("begin partial");
            public override void EndPartialTick() => Log.Add("end partial");
            public override void ClearStaged() { }

            public override DebugDrawContext CreateScopedDrawContext(DrawCoordinates drawSpace, DrawOpacity opacity, float secondsToLive = 0) =>
                new DebugDrawContext(this, drawSpace, opacity, secondsToLive);
        }

        [Fact]
        public void ContextsAndPartialTicksReportToTheirDebugDraw()
        {
            var draw = new RecordingDraw();

            using (draw.CreatePartialTickContext())
            {
                using (DebugDrawContext context = draw.CreateScopedDrawContext(DebugDraw.DrawCoordinates.ScreenSpace, DebugDraw.DrawOpacity.Transparent, 2))
                {
                    context.DrawLine(new Vector3(0, 1, 0), new Vector3(4, 1, 0), 2, 0xFF0000FF);
                    // A line of width 2 is expected to add six vertices.
                    Assert.Equal(6, context.Vertices.Count);
                    context.DrawFilledCircle(new Vector3(0, 1, 0), 3, 0xFF0000FF, 8);
                    Assert.All(context.Colors, color => Assert.Equal(0xFF0000FFu, color));
                    // Every vertex keeps Y = 1, the height of the given points.
                    Assert.All(context.Vertices, vertex => Assert.Equal(Real.One, vertex.Y));
                    Assert.Equal(System.Environment.CurrentManagedThreadId, context.ThreadId);
                }
            }

            // The circle with 8 segments accounts for the other 24 vertices (30 − 6), three per
            // segment. The context ends on disposal, before the outer partial tick ends.
            Assert.Equal(new[] { "begin partial", "end ScreenSpace Transparent 2 30 FF0000FF", "end partial" }, draw.Log);
        }
    }
}
