using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace evveTix.Calibration {
    /// <summary>
    /// Builds a 19 by 19 checkerboard spanning -0.5 to 0.5 in x and y, and the 20 by 20 lattice of
    /// cell corners as points.
    /// </summary>
    public class CalibrationPattern {
        public const int ROWS = 19;
        public const int COLUMNS = 19;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        private GraphicsDevice device;
        private CullMode cullMode = CullMode.None;
        /// <summary>
        /// Six vertices per cell: 19 * 19 * 6 = 2166 vertices, drawn as 722 triangles.
        /// </summary>
        private VertexPositionColor[] v = new VertexPositionColor[ROWS * COLUMNS * 6];
        private Effect effect;
        private Vector3[] topLefts = new Vector3[ROWS * COLUMNS];
        private Vector3[] topRights = new Vector3[ROWS * COLUMNS];
        private Vector3[] bottomLefts = new Vector3[ROWS * COLUMNS];
        private Vector3[] bottomRights = new Vector3[ROWS * COLUMNS];
        const int V = 6;
        const int VBG = 0;
        /// <summary>
        /// These are static, so constructing any instance rebuilds UniqueVertexes for all
        /// instances.
        /// </summary>
        static List<Vector3> uniqueVertexPositions;
        public static VertexPositionColor[] UniqueVertexes;
        private VertexBuffer uniqueVertexBuffer;
        /// <summary>
        /// 0.47368422 is -0.5 + 18/19, the minimum x or y of the last cell along that axis.
        /// </summary>
        public static Vector3[] Corners = new[] {
            new Vector3(-0.5f , -0.5f, 0f),
            new Vector3(0.47368422f , -0.5f, 0f),
            new Vector3(-0.5f , 0.47368422f, 0f),
            new Vector3(0.47368422f , 0.47368422f, 0f)
        };
        public CalibrationPattern(SceneHost scene) {
            device = scene.GraphicsDevice;
            vertexDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
            Tesselate();
            vertexBuffer = new VertexBuffer(device, v.Length * VertexPositionColor.SizeInBytes, BufferUsage.WriteOnly);
            vertexBuffer.SetData(v);
            uniqueVertexBuffer = new VertexBuffer(device, UniqueVertexes.Length * VertexPositionColor.SizeInBytes, BufferUsage.WriteOnly);
            uniqueVertexBuffer.SetData(UniqueVertexes);
            effect = scene.Content.Load<Effect>("Calibration");
        }
        public void Draw(Matrix world, Matrix view, Matrix projection, float k1, float k2) {
            Draw(world, view, projection, k1, k2, true, false);
        }
        public void DrawPoints(Matrix world, Matrix view, Matrix projection, float k1, float k2) {
            Draw(world, view, projection, k1, k2, false, true);
        }
        private void Draw(Matrix world, Matrix view, Matrix projection, float k1, float k2, bool patternEnabled, bool pointsEnabled) {
            device.RenderState.CullMode = cullMode;
            // The Calibration effect must declare every parameter named here.
            effect.Parameters["World"].SetValue(world);
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            // Width over height, e.g. 1920/1080 ≈ 1.778. A zero-height viewport gives infinity.
            effect.Parameters["aspectRatio"].SetValue(device.Viewport.Width / (float)device.Viewport.Height);
            effect.Parameters["k1"].SetValue(k1);
            effect.Parameters["k2"].SetValue(k2);

            // SaveState restores device state at End, so the PointSize set inside the passes does
            // not persist. CullMode is set before Begin, so it stays in effect.
            effect.Begin(SaveStateMode.SaveState);

            // Every pass of every technique draws the geometry, not only the current technique.
            foreach (var technique in effect.Techniques) {
                foreach (var pass in technique.Passes) {
                    pass.Begin();
                    device.VertexDeclaration = vertexDeclaration;

                    if (patternEnabled) {
                        device.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionColor.SizeInBytes);
                        device.DrawPrimitives(PrimitiveType.TriangleList, 0, v.Length / 3);
                    }

                    if (pointsEnabled) {
                        device.RenderState.PointSize = 4.0f;
                        device.Vertices[0].SetSource(uniqueVertexBuffer, 0, VertexPositionColor.SizeInBytes);
                        device.DrawPrimitives(PrimitiveType.PointList, 0, UniqueVertexes.Length);
                    }

                    pass.End();
                }
            }
            effect.End();
        }
        private void Tesselate() {
            uniqueVertexPositions = new List<Vector3>(20*20);
            for (int i = 0; i < VBG; i++)
                v[i].Color = Color.White;
            // Every cell starts black, and Tesselate(row, column) turns alternate cells white.
            for (int i = 0; i < v.Length; i++)
                v[i].Color = Color.Black;
            for (int r = 0; r < ROWS; r++)
                for (int c = 0; c < COLUMNS; c++)
                    Tesselate(r, c);

            int j=0;
            // 361 bottom-right corners plus one extra row, one extra column and one corner make
            // 400 = 20 * 20 lattice points.
            UniqueVertexes = new VertexPositionColor[bottomRights.Length + COLUMNS + ROWS + 1];
            for (int i = 0; i < bottomRights.Length; i++)
                UniqueVertexes[j++].Position = bottomRights[i];
            for (int i = 0; i < COLUMNS; i++)
                UniqueVertexes[j++].Position = topRights[i];
            for (int i = 0; i < bottomLefts.Length / ROWS; i++)
                UniqueVertexes[j++].Position = bottomLefts[i * ROWS];
            UniqueVertexes[j++].Position = topLefts[0];

            // Uses a linear scan with exact float equality, so positions that differ in the last
            // bit count as separate points. This list replaces the positions written above.
            for (int i = 0; i < v.Length; i++)
                AddUniqueVertex(v[i].Position);
            // More than 400 distinct positions would run past the array and throw. With fewer, the
            // trailing entries keep the first-pass positions and the default colour.
            for (j = 0; j < uniqueVertexPositions.Count; j++) {
                UniqueVertexes[j].Position = uniqueVertexPositions[j];
                UniqueVertexes[j].Color = Color.Violet;
            }
        }
        private static int AddUniqueVertex(Vector3 v) {
            if(!uniqueVertexPositions.Contains(v)) {
                uniqueVertexPositions.Add(v);
                return 1;
            }
            return 0;
        }
        private void Tesselate(int row, int column) {
            // The cell index uses row * ROWS, and Position divides both axes by ROWS. Both hold
            // only while ROWS equals COLUMNS.
            int start = (row * ROWS + column) * V;
            Vector3 v0 = new Vector3(0, 1, 0);
            Vector3 v1 = new Vector3(1, 1, 0);
            Vector3 v2 = new Vector3(0, 0, 0);
            Vector3 v3 = new Vector3(1, 0, 0);
            v[start + 0].Position = v0;
            v[start + 1].Position = v1;
            v[start + 2].Position = v3;
            v[start + 3].Position = v0;
            v[start + 4].Position = v3;
            // The unit square is split into (0,1),(1,1),(1,0) and (0,1),(1,0),(0,0). Culling is
            // off, so winding does not matter.
            v[start + 5].Position = v2;
            int c = column;
            // Shifting the column on even rows alternates colours: cell (0,0) is black, while
            // (0,1) and (1,0) are white.
            if (row % 2 == 0) c++;
            if ((c % 2) == 0) {
                for (int s = 0; s < V; s++)
                    v[start + s].Color = Color.White;
            }
            Position(row, column);


            // These corners are read after Position has run, so they hold final positions.
            topLefts[row * ROWS + column] = v[start + 0].Position;
            topRights[row * ROWS + column] = v[start + 1].Position;
            bottomLefts[row * ROWS + column] = v[start + 5].Position;
            bottomRights[row * ROWS + column] = v[start + 4].Position;
        }
        private void Position(int row, int column) {
            int start = (row * ROWS + column) * V;
            // Cell (r, c) is scaled by 1/19 and offset to -0.5 + c/19 in x and -0.5 + r/19 in y.
            // Row 18, column 18 spans 0.4737 to 0.5.
            double d = -0.5d + column / (double)ROWS;
            double d2 = -0.5d + row / (double)ROWS;
            for (int i = 0; i < V; i++) {
                double num = v[start + i].Position.X;
                double num2 = v[start + i].Position.Y;
                num /= ROWS;
                num2 /= ROWS;
                num += d;
                num2 += d2;
                v[start + i].Position.X = (float)num;
                v[start + i].Position.Y = (float)num2;
            }
        }
    }
}
