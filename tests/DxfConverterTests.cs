using System;
using System.IO;
using ModelConverter;
using Xunit;

namespace BelviLix.Tests
{
    public class DxfConverterTests
    {
        // Block B: a line, a spline (never drawn in a block) and an insert of block C (a line).
        // Entities: insert of B, insert of an undefined block, a triangle and a quad 3DFACE, a line,
        // a quadratic spline, a circle of radius 10 and a closed LWPOLYLINE of 3 vertexes facing Y.
        private const string Drawing =
            "0 SECTION 2 BLOCKS 0 BLOCK 2 B 10 0 20 0 30 0 0 LINE 10 0 20 0 30 0 11 1 21 0 31 0 " +
            "0 SPLINE 71 2 40 0 40 0 40 0 40 1 40 1 40 1 10 0 20 0 30 0 10 1 20 1 30 0 10 2 20 0 30 0 " +
            "0 INSERT 2 C 10 0 20 0 30 0 0 ENDBLK 0 BLOCK 2 C 0 LINE 10 0 20 0 30 0 11 0 21 1 31 0 0 ENDBLK 0 ENDSEC " +
            "0 SECTION 2 ENTITIES 0 INSERT 2 B 10 10 20 0 30 0 0 INSERT 2 MISSING 10 0 20 0 30 0 " +
            "0 3DFACE 10 0 20 0 30 0 11 1 21 0 31 0 12 1 22 1 32 0 13 1 23 1 33 0 " +
            "0 3DFACE 10 0 20 0 30 0 11 1 21 0 31 0 12 1 22 1 32 0 13 0 23 1 33 0 " +
            "0 LINE 10 0 20 0 30 0 11 0 21 0 31 1 " +
            "0 SPLINE 71 2 40 0 40 0 40 0 40 1 40 1 40 1 10 0 20 0 30 0 10 1 20 1 30 0 10 2 20 0 30 0 " +
            "0 CIRCLE 10 0 20 0 30 0 40 10 " +
            "0 LWPOLYLINE 90 3 70 1 10 1 20 2 10 3 20 2 10 3 20 4 210 0 220 1 230 0 0 ENDSEC 0 EOF";

        private static byte[] Convert(string pairs, bool inserts, bool faces, bool splines, bool lines, bool circles, out int nodes)
        {
            string file = null;
            if (pairs != null)
            {
                file = Path.GetTempFileName();
                File.WriteAllText(file, string.Join("\n", pairs.Split(' ')) + "\n");
            }
            MemoryStream ms = new MemoryStream();
            nodes = new DxfConverter(file, inserts, faces, splines, lines, circles).ConvertToGmModel(ref ms);
            if (file != null)
                File.Delete(file);
            return ms.ToArray();
        }

        private static double[] Node(byte[] b, int i)
        {
            return new double[] { BitConverter.ToInt16(b, i * 28), BitConverter.ToInt16(b, i * 28 + 2),
                BitConverter.ToDouble(b, i * 28 + 4), BitConverter.ToDouble(b, i * 28 + 12), BitConverter.ToDouble(b, i * 28 + 20) };
        }

        [Fact]
        public void ConvertToGmModel_WritesEveryEntityAsNodes()
        {
            byte[] b = Convert(Drawing, true, true, true, true, true, out int nodes);

            // colour 1 + inserts 4 + faces 3+4 + line 2 + spline 3 + circle 24*4 + closed polyline 4
            Assert.Equal(117, nodes);
            Assert.Equal(117 * 28, b.Length);
            Assert.Equal(new double[] { 1, 100, 169, 172, 182 }, Node(b, 0));
        }

        [Theory]
        [InlineData(false, false, false, false, false, 5)]
        [InlineData(true, false, false, false, false, 9)]
        [InlineData(false, true, false, false, false, 12)]
        [InlineData(false, false, true, false, false, 8)]
        [InlineData(false, false, false, true, false, 7)]
        [InlineData(false, false, false, false, true, 101)]
        public void ConvertToGmModel_DrawsOnlyFlaggedKindsButAlwaysPolylines(bool inserts, bool faces, bool splines, bool lines, bool circles, int expected)
        {
            Convert(Drawing, inserts, faces, splines, lines, circles, out int nodes);

            Assert.Equal(expected, nodes);
        }

        [Fact]
        public void ConvertToGmModel_SplineRingAndFacingPolylineRules()
        {
            byte[] b = Convert(Drawing, true, true, true, true, true, out int nodes);

            // Spline in 3 points: the middle one of the quadratic (0,0) (1,1) (2,0) is (1, 0.5).
            Assert.Equal(new double[] { 3, 1, 1, 0.5, 0 }, Node(b, 15));
            // The circle is a ring from the radius to 2.5 % beyond it.
            Assert.Equal(10, Math.Sqrt(Node(b, 17)[2] * Node(b, 17)[2] + Node(b, 17)[3] * Node(b, 17)[3]), 9);
            Assert.Equal(10.25, Math.Sqrt(Node(b, 18)[2] * Node(b, 18)[2] + Node(b, 18)[3] * Node(b, 18)[3]), 9);
            // A polyline facing Y maps (x, y) to (x, z); closing repeats the first point.
            Assert.Equal(new double[] { 2, 1, 1, 0, 2 }, Node(b, 113));
            Assert.Equal(new double[] { 3, 1, 1, 0, 2 }, Node(b, 116));
        }

        [Fact]
        public void ConvertToGmModel_InsertFacingX_TurnsBlockXToMinusZ()
        {
            // Block line (0,0,0)-(1,0,0) inserted at OCS (0,0,5) with normal X, i.e. world (5,0,0).
            byte[] b = Convert("0 SECTION 2 BLOCKS 0 BLOCK 2 W 0 LINE 10 0 20 0 30 0 11 1 21 0 31 0 0 ENDBLK 0 ENDSEC " +
                "0 SECTION 2 ENTITIES 0 INSERT 2 W 10 0 20 0 30 5 210 1 220 0 230 0 0 ENDSEC 0 EOF",
                true, false, false, false, false, out int nodes);

            Assert.Equal(new double[] { 2, 1, 5, 0, 0 }, Node(b, 1));
            Assert.Equal(new double[] { 3, 1, 5, 0, -1 }, Node(b, 2));
        }

        [Fact]
        public void ConvertToGmModel_InsertRotatedBy90_TurnsBlockXToY()
        {
            // Block line (0,0,0)-(1,0,0) inserted at (10,0,0), rotated 90 degrees about the normal Z.
            byte[] b = Convert("0 SECTION 2 BLOCKS 0 BLOCK 2 W 0 LINE 10 0 20 0 30 0 11 1 21 0 31 0 0 ENDBLK 0 ENDSEC " +
                "0 SECTION 2 ENTITIES 0 INSERT 2 W 10 10 20 0 30 0 50 90 0 ENDSEC 0 EOF",
                true, false, false, false, false, out int nodes);

            Assert.Equal(10, Node(b, 2)[2], 9);
            Assert.Equal(1, Node(b, 2)[3], 9);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a drawing")]
        public void ConvertToGmModel_NoFileNameOrNotDxf_WritesEmptyModel(string pairs)
        {
            byte[] b = Convert(pairs, true, true, true, true, true, out int nodes);

            Assert.Equal(0, nodes);
            Assert.Empty(b);
        }
    }
}
