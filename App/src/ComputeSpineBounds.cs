/*
 * Computes screen-space rectangles around a posed character for a camera. GetCharacterScreenBounds
 * derives a pixel margin from part of the left shin's length projected at the distance of
 * transforms[0]. It then grows a min/max box around those of ten projected bone positions that
 * land in the depth range 0 to 1, and pads and clamps that box to the camera resolution.
 * UnionRectangles merges two boxes, and ComputeSpineBox builds a square around the projected
 * middle spine, sized from the character's height.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.Optics;

public sealed class ComputeSpineBounds {
    public static SharpDX.Rectangle GetCharacterScreenBounds(evveTix.CharacterAnimation.Character3D character,
        SharpDX.Matrix[] transforms, evveTix.Optics.Camera camera) {
        int margin = ComputeMarginPixels(character, transforms, camera);
        return GetPaddedCharacterBounds(character, transforms, camera, margin);
    }

    public static int ComputeMarginPixels(evveTix.CharacterAnimation.Character3D character, SharpDX.Matrix[] transforms,
        evveTix.Optics.Camera camera) {
        // Sixty percent of the left shin offset length is the world-space size turned into pixels,
        // and its distance is taken from the camera to the translation of transforms[0].
        float size = character.LShin.Offset.Length() * 0.6f;
        SharpDX.Vector3 toRoot = transforms[0].TranslationVector - camera.Position;
        float m = camera.Project(size, toRoot.Length());
        // Abs and Ceiling make the margin a whole positive pixel count, and the floor of 1 keeps
        // it nonzero: a projected 2.3 or -2.3 becomes 3, and 0.2 becomes 1.
        m = (float)System.Math.Ceiling(System.Math.Abs(m));
        if (m < 1f) {
            m = 1f;
        }

        return (int)m;
    }

    public static SharpDX.Rectangle GetPaddedCharacterBounds(evveTix.CharacterAnimation.Character3D character,
        SharpDX.Matrix[] transforms, evveTix.Optics.Camera camera, int margin) {
        // The box starts inverted (min at the resolution, max at 0) so the first visible point
        // sets both ends; if no point is visible it stays inverted and ClampBounds widens it to
        // the full frame.
        int minX = camera.ResolutionWidth;
        int maxX = 0;
        int minY = camera.ResolutionHeight;
        int maxY = 0;
        // GetDepth results index into transforms, so transforms needs an entry for each of these
        // bones. The points are the root, the first child of each forearm, each shin and the neck,
        // and the forearms and shins themselves.
        ExpandBounds(character.Root.GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.LForearm.Children[0].GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.RForearm.Children[0].GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.LShin.Children[0].GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.RShin.Children[0].GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.Neck.Children[0].GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.LForearm.GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.RForearm.GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.LShin.GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        ExpandBounds(character.RShin.GetDepth(), transforms, camera, ref minX, ref maxX, ref minY, ref maxY);
        return ClampBounds(camera, minX, maxX, minY, maxY, margin);
    }

    private static void ExpandBounds(int boneIndex, SharpDX.Matrix[] transforms, evveTix.Optics.Camera camera,
        ref int minX, ref int maxX, ref int minY, ref int maxY) {
        SharpDX.Vector3 q = camera.Project(transforms[boneIndex].TranslationVector);
        // Points whose projected Z lies outside 0 to 1 are ignored and leave the bounds unchanged.
        if (0f <= q.Z) {
            if (q.Z <= 1f) {
                // Minimums are floored and maximums ceiled so the integer box covers the projected
                // point; X 12.4 gives minX 12 and maxX 13.
                if (q.X <= minX) {
                    minX = (int)System.Math.Floor(q.X);
                }

                if (q.X > maxX) {
                    maxX = (int)System.Math.Ceiling(q.X);
                }

                if (q.Y <= minY) {
                    minY = (int)System.Math.Floor(q.Y);
                }

                if (q.Y > maxY) {
                    maxY = (int)System.Math.Ceiling(q.Y);
                }
            }
        }
    }

    private static SharpDX.Rectangle ClampBounds(evveTix.Optics.Camera camera, int minX, int maxX, int minY, int maxY,
        int margin) {
        // Padding comes before clamping, so a box near the edge is cut at 0 or at the resolution
        // rather than shifted inward.
        minX -= margin;
        minY -= margin;
        maxX += margin;
        maxY += margin;
        minX = System.Math.Max(0, minX);
        minX = System.Math.Min(camera.ResolutionWidth, minX);
        minY = System.Math.Max(0, minY);
        minY = System.Math.Min(camera.ResolutionHeight, minY);
        maxX = System.Math.Min(camera.ResolutionWidth, maxX);
        maxY = System.Math.Min(camera.ResolutionHeight, maxY);
        // Raising each maximum to at least its minimum keeps the width and height non-negative.
        maxX = System.Math.Max(minX, maxX);
        maxY = System.Math.Max(minY, maxY);
        // If an axis spans less than one margin after clamping, that axis is widened to the whole
        // resolution; with margin 3, an X range of 638..640 on a 640-wide camera becomes 0..640.
        if (maxX < minX + margin) {
            minX = 0;
            maxX = camera.ResolutionWidth;
        }

        if (maxY < minY + margin) {
            minY = 0;
            maxY = camera.ResolutionHeight;
        }

        return new SharpDX.Rectangle(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Smallest rectangle covering both inputs, from the lower X and Y to the larger Right and
    /// Bottom; a(10,10,5,5) and c(20,0,5,5) give X 10, Y 0, width 15, height 15. Empty inputs are
    /// not skipped.
    /// </summary>
    public static SharpDX.Rectangle UnionRectangles(SharpDX.Rectangle a, SharpDX.Rectangle c) {
        SharpDX.Rectangle e;
        e = default(SharpDX.Rectangle);
        e.X = System.Math.Min(a.X, c.X);
        e.Y = System.Math.Min(a.Y, c.Y);
        int h = System.Math.Max(a.Right, c.Right);
        int m = System.Math.Max(a.Bottom, c.Bottom);
        e.Width = h - e.X;
        e.Height = m - e.Y;
        return e;
    }

    public static FloatRectangle ComputeSpineBox(evveTix.CharacterAnimation.Character3D character,
        evveTix.CharacterAnimation.Pose3D pose, evveTix.Optics.Camera camera) {
        float halfSize;
        SharpDX.Vector3 spinePosition, projected;
        float size, distance, height;
        // The spine's absolute transform under the given pose supplies the centre of the box.
        SharpDX.Matrix v = character.MiddleSpine.GetAbsoluteTransform(pose);
        spinePosition = v.TranslationVector;
        projected = camera.Project(spinePosition);
        SharpDX.Vector3 toCamera = camera.Position - spinePosition;
        distance = toCamera.Length();
        // The character height is projected at the spine's camera distance, and the square's side
        // is 1.5 times that. A projected height of 200 gives a 300-pixel square that starts 150
        // pixels up and left of the projected spine. The square is not clamped to the screen.
        height = camera.Project(character.Height, distance);
        halfSize = 0.75f * height;
        size = 2f * halfSize;
        FloatRectangle co = new FloatRectangle {
            Width = size,
            Height = size,
            X = projected.X - halfSize,
            Y = projected.Y - halfSize
        };
        return co;
    }
}
