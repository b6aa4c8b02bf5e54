/*
 * Builds the ribbon icons at run time from vector path data. Each public factory gets a 32x32
 * drawing for a key from BuildArt, freezes it and wraps it in a DrawingImage. The small variant
 * puts the same art in an extra group scaled by half. An unknown key or bad path data throws
 * inside BuildArt. The factories log that and return null, so the button is created without an
 * image. AllKeys lists the same four keys that BuildArt's switch handles.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.UI
{
    /// <summary>
    /// Ribbon icons drawn with WPF geometry, so no image files are needed.
    /// </summary>
    public static class RibbonIcons
    {
        /// <summary>
        /// The same constants serve as the switch labels in BuildArt. A new key needs both a case
        /// there and an entry in AllKeys.
        /// </summary>
        public const string KeyView2Plan = "View2Plan";
        public const string KeySectionToPlan = "SectionToPlan";
        public const string KeyProfileToPlan = "ProfileToPlan";
        public const string KeyHelp = "Help";

        /// <summary>The keys of every icon this class can draw.</summary>
        public static string[] AllKeys()
        {
            return new string[] { KeyView2Plan, KeySectionToPlan, KeyProfileToPlan, KeyHelp };
        }

        /// <summary>A frozen 32x32 image for RibbonButton.LargeImage, or null if the key's art fails.</summary>
        public static DrawingImage CreateLarge(string key)
        {
            // CanFreeze is checked because Freeze throws on objects that cannot be frozen. A
            // frozen image is read-only and can be used from threads other than the one that built
            // it.
            try
            {
                DrawingGroup art = BuildArt(key);
                if (art.CanFreeze) { art.Freeze(); }
                DrawingImage image = new DrawingImage(art);
                if (image.CanFreeze) { image.Freeze(); }
                return image;
            }
            catch (System.Exception ex)
            {
                Log.Write("RibbonIcons.CreateLarge('" + key + "') failed - button without image", ex);
                return null;
            }
        }

        /// <summary>A frozen 16x16 image for RibbonButton.Image, or null if the key's art fails.</summary>
        public static DrawingImage CreateSmall(string key)
        {
            try
            {
                // The transparent 32x32 rectangle fixes the group's bounds to the full canvas.
                // After the 0.5 scale the image is therefore 16x16, even where the art does not
                // reach the corners.
                DrawingGroup group = new DrawingGroup();
                group.Transform = new ScaleTransform(0.5, 0.5);
                group.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.Transparent, null,
                    new RectangleGeometry(new Rect(0, 0, 32, 32))));
                group.Children.Add(BuildArt(key));
                if (group.CanFreeze) { group.Freeze(); }
                DrawingImage image = new DrawingImage(group);
                if (image.CanFreeze) { image.Freeze(); }
                return image;
            }
            catch (System.Exception ex)
            {
                Log.Write("RibbonIcons.CreateSmall('" + key + "') failed - button without image", ex);
                return null;
            }
        }

        /// <summary>The icon art on a 32x32 canvas: dark tile, pale terrain, red ground, yellow design.</summary>
        private static DrawingGroup BuildArt(string key)
        {
            // The transparent full-size rectangle pins the drawing's bounds to 0..32, so the
            // DrawingImage is not cropped to the visible strokes. The dark tile is inset by one
            // unit on each side and has 4-unit corner radii.
            DrawingGroup group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.Transparent, null,
                new RectangleGeometry(new Rect(0, 0, 32, 32))));
            group.Children.Add(new GeometryDrawing(Solid(0x3B, 0x42, 0x52), null,
                new RectangleGeometry(new Rect(1, 1, 30, 30), 4, 4)));

            switch (key)
            {
                case KeyView2Plan:
                    View2PlanArt(group);
                    break;
                case KeySectionToPlan:
                    SectionArt(group);
                    break;
                case KeyProfileToPlan:
                    ProfileArt(group);
                    break;
                case KeyHelp:
                    HelpArt(group);
                    break;
                default:
                    // This throw is the only way an unknown key is reported; CreateLarge and
                    // CreateSmall catch it and return null.
                    throw new ArgumentException("Unknown icon key '" + key + "'.");
            }
            return group;
        }

        /// <summary>Form-view pick: terrain section with a yellow design polyline and a cyan pick ray.</summary>
        private static void View2PlanArt(DrawingGroup g)
        {
            Brush groundBrush = Solid(0xC8, 0xCD, 0xD6);
            Brush groundRed = Solid(0xE5, 0x48, 0x4D);
            Brush designYellow = Solid(0xF5, 0xC4, 0x00);
            Brush rayCyan = Solid(0x22, 0xC3, 0xE6);

            // The path strings use WPF path markup: M moves, L, H and V draw lines, C and S draw
            // cubic curves, Q draws a quadratic curve and Z closes a figure. Children are painted
            // in the order they are added, so later strokes lie on top.
            Stroke(g, groundBrush, 1, "M6,4 V15 M10,4 V15 M14,4 V15 M18,4 V15 M22,4 V15 M26,4 V15 M4.5,15 H27.5");
            Stroke(g, groundRed, 1.75, "M4.5,11 L8,8 L12,10 L16,6 L20,9 L24,6.5 L27.5,8");
            Stroke(g, designYellow, 2.25, "M4,27 C9,18 14,30 19,24 S25,19 28,21");
            Stroke(g, groundRed, 1.25, "M6.5,22 V26 M10.5,22 V26 M14.5,23.6 V27.6 M26.5,18.6 V22.6");

            // The curved ray is stroked first and its arrowhead filled afterwards, so the head
            // covers the end of the curve.
            Stroke(g, rayCyan, 2, "M25,5.5 Q29.5,13 22.8,18.6");
            Fill(g, rayCyan, "M19.3,21.8 L21,16.6 L24.6,21.2 Z");
        }

        /// <summary>Section view: terrain section, yellow design arc, matching cyan point with leader.</summary>
        private static void SectionArt(DrawingGroup g)
        {
            Brush groundBrush = Solid(0xC8, 0xCD, 0xD6);
            Brush groundRed = Solid(0xE5, 0x48, 0x4D);
            Brush designYellow = Solid(0xF5, 0xC4, 0x00);
            Brush pointCyan = Solid(0x22, 0xC3, 0xE6);

            Stroke(g, groundBrush, 1.5, "M3.5,11 L10,8.5 L22,8.5 L28.5,11");
            Stroke(g, groundRed, 1.75, "M10.5,8.5 L13,14 L19,14 L21.5,8.5");
            Stroke(g, designYellow, 2.25, "M4,26.5 C11,23 21,23 28,26.5");

            // The leader and the triangle form a pointer whose tip touches the design arc. The
            // arc's midpoint at x=16 works out to y = 0.125·26.5 + 0.75·23 + 0.125·26.5 = 23.875,
            // just above the tip at y=24.
            Stroke(g, pointCyan, 1.75, "M16,16 V21");
            Fill(g, pointCyan, "M12.5,20 L19.5,20 L16,24 Z");
        }

        /// <summary>Longitudinal section: stationing ticks, yellow hump profile, cyan point on it.</summary>
        private static void ProfileArt(DrawingGroup g)
        {
            Brush groundBrush = Solid(0xC8, 0xCD, 0xD6);
            Brush groundRed = Solid(0xE5, 0x48, 0x4D);
            Brush designYellow = Solid(0xF5, 0xC4, 0x00);
            Brush pointCyan = Solid(0x22, 0xC3, 0xE6);

            Stroke(g, groundBrush, 1, "M8,4 V13 M16,4 V13 M24,4 V13 M4.5,13 H27.5");
            Stroke(g, groundRed, 1.75, "M4.5,10 L9,6 L14,9 L19,5.5 L23,8 L27.5,6");
            Stroke(g, designYellow, 2.25, "M4,27 C10,20 15,29 21,24 S26,21 28,22");
            Stroke(g, pointCyan, 1.75, "M16,15 V19.5");
            Fill(g, pointCyan, "M12.5,18.5 L19.5,18.5 L16,22.5 Z");
        }

        /// <summary>Help: white question mark and dot.</summary>
        private static void HelpArt(DrawingGroup g)
        {
            // Unlike the other icons, this one uses no terrain colours. The dot is a filled
            // ellipse of radius 1.6 centred at (16,23.5), below the stroke's end at (16,19).
            Stroke(g, System.Windows.Media.Brushes.White, 2.5, "M11.5,11.5 C11.5,6.5 20.5,6.5 20.5,11.5 C20.5,15 16,15 16,19");
            g.Children.Add(new GeometryDrawing(System.Windows.Media.Brushes.White, null,
                new EllipseGeometry(new System.Windows.Point(16, 23.5), 1.6, 1.6)));
        }

        /// <summary>
        /// Round caps extend a stroke by half its thickness past its endpoints; a 2.25-wide stroke
        /// reaches 1.125 units beyond them. Geometry.Parse throws on malformed data, and that
        /// exception surfaces through the factory's catch.
        /// </summary>
        private static void Stroke(DrawingGroup g, Brush brush, double thickness, string data)
        {
            Pen pen = new Pen(brush, thickness);
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.LineJoin = PenLineJoin.Round;
            g.Children.Add(new GeometryDrawing(null, pen, System.Windows.Media.Geometry.Parse(data)));
        }

        private static void Fill(DrawingGroup g, Brush brush, string data)
        {
            g.Children.Add(new GeometryDrawing(brush, null, System.Windows.Media.Geometry.Parse(data)));
        }

        /// <summary>
        /// Brushes are frozen at creation so that the drawings that use them can also be frozen.
        /// </summary>
        private static SolidColorBrush Solid(byte r, byte g, byte b)
        {
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
