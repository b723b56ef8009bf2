using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Color = System.Drawing.Color;

namespace BrareRio.Utils
{
    /// <summary>
    /// Draws the plane sketch of a bar into a PNG image: its curves in X and Y, fitted into the
    /// image, with the segment lengths, bend angles and radii written beside them.
    /// </summary>
    public class PngCreator
    {
        private const int c_margin = 20;

        private readonly Bitmap m_bitmap;
        private readonly Graphics m_graphics;
        private float m_width = 1;
        private float m_fontSize = 8;
        private NumberFormatInfo m_nfi = NumberFormatInfo.CurrentInfo;
        private NumberFormatInfo m_nfiAlternative = NumberFormatInfo.CurrentInfo;
        private string m_sufix = string.Empty;
        private string m_alternativeSufix = string.Empty;
        private string m_overrideString;

        public PngCreator(int width, int height)
        {
            m_bitmap = new Bitmap(width, height);
            m_graphics = Graphics.FromImage(m_bitmap);
            m_graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        }

        public void setWidth(float width)
        {
            m_width = width;
        }

        public void setFontSize(float size)
        {
            m_fontSize = size;
        }

        /// <summary>
        /// Number formats of the lengths and radii, and of the angles.
        /// </summary>
        public void setNumberFormat(NumberFormatInfo nfi, NumberFormatInfo nfiAlternative)
        {
            m_nfi = nfi;
            m_nfiAlternative = nfiAlternative;
        }

        /// <summary>
        /// The unit written after lengths and radii.
        /// </summary>
        public void setSufix(string sufix)
        {
            m_sufix = sufix;
        }

        /// <summary>
        /// The unit written after angles.
        /// </summary>
        public void setAlternativeSufix(string sufix)
        {
            m_alternativeSufix = sufix;
        }

        /// <summary>
        /// Written instead of every value.
        /// </summary>
        public void setOverrideString(string text)
        {
            m_overrideString = text;
        }

        /// <summary>
        /// Fills the image with the colour, white without one.
        /// </summary>
        public void drawGround(Color? color)
        {
            m_graphics.Clear(color ?? Color.White);
        }

        /// <summary>
        /// Draws the curves, fitted into the image when fit is set (else at one pixel a unit),
        /// and, when labels is set, the values: the length of each curve at its middle, the angle
        /// at the start of each curve and the radius of each arc; negative values and missing
        /// lists are left out.
        /// </summary>
        public void drawCurves(IList<Curve> curves, bool fit, bool labels, List<double> lengths, List<double> angles, List<double> radii = null)
        {
            var polylines = curves.Select(cv => cv.Tessellate().Select(pt => new PointF((float)pt.X, (float)pt.Y)).ToList()).ToList();
            var all = polylines.SelectMany(p => p).ToList();
            if (!all.Any())
            {
                return;
            }
            float minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            float scale = 1;
            if (fit)
            {
                var sx = (m_bitmap.Width - 2 * c_margin) / System.Math.Max(maxX - minX, 1e-6f);
                var sy = (m_bitmap.Height - 2 * c_margin) / System.Math.Max(maxY - minY, 1e-6f);
                scale = System.Math.Min(sx, sy);
            }
            Func<PointF, PointF> toImage = p => new PointF(c_margin + (p.X - minX) * scale, m_bitmap.Height - c_margin - (p.Y - minY) * scale);

            using (var pen = new Pen(Color.Black, m_width))
            using (var font = new Font(FontFamily.GenericSansSerif, m_fontSize, GraphicsUnit.Pixel))
            {
                for (int i = 0; i < polylines.Count; ++i)
                {
                    var pts = polylines[i].Select(toImage).ToArray();
                    if (pts.Length > 1)
                    {
                        m_graphics.DrawLines(pen, pts);
                    }
                    if (!labels)
                    {
                        continue;
                    }
                    var mid = toImage(new PointF((float)curves[i].Evaluate(0.5, true).X, (float)curves[i].Evaluate(0.5, true).Y));
                    var start = pts.First();
                    writeValue(lengths, i, m_nfi, m_sufix, string.Empty, font, mid, false);
                    writeValue(radii, i, m_nfi, m_sufix, "R ", font, new PointF(mid.X, mid.Y + m_fontSize), false);
                    writeValue(angles, i, m_nfiAlternative, m_alternativeSufix, string.Empty, font, start, true);
                }
            }
        }

        /// <summary>
        /// Writes values[index]; a negative value, or a zero one when skipZero, is left out.
        /// </summary>
        private void writeValue(List<double> values, int index, NumberFormatInfo nfi, string sufix, string prefix, Font font, PointF at, bool skipZero)
        {
            if (values == null || index >= values.Count || values[index] < 0 || (skipZero && values[index] == 0))
            {
                return;
            }
            var text = m_overrideString ?? prefix + values[index].ToString("N", nfi) + (sufix.Length > 0 ? " " + sufix : string.Empty);
            m_graphics.DrawString(text, font, Brushes.Black, at);
        }

        /// <summary>
        /// Writes the image to the file as PNG and releases it.
        /// </summary>
        public void writeAndClose(string fileName)
        {
            m_bitmap.Save(fileName, ImageFormat.Png);
            m_graphics.Dispose();
            m_bitmap.Dispose();
        }
    }
}
