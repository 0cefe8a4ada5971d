/*
 * Draws one page of a CLayout onto a WPF canvas. Each render first builds a Typeface for every
 * layout font from its numeric italic, weight and stretch codes. It then walks the layout's
 * elements and draws text (type 1) and lines (type 2) for this page. Positions are shifted by the
 * layout offset and then scaled.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace Melvovia {
    public class CCanvas : Canvas {
        private CLayout layout;
        private int pageNumber;
        private double[] sampleData = { 2.34, 3.45, 4.56, 5.67, 6.78, 7.89, 8.90 };

        public CCanvas(CLayout lay, int page) {
            layout = lay;
            pageNumber = page;
        }

        /// <summary>
        /// WPF calls this when the canvas renders; all drawing happens in RenderLayout, which
        /// accepts any DrawingContext.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            RenderLayout(dc);
        }

        public void RenderLayout(DrawingContext dc) {
            // Without a layout the canvas stays empty.
            if (layout == null) return;

            FormattedText text;
            var culture = new System.Globalization.CultureInfo("en-GB");

            // Pre-calc Typefaces
            var typefaces = new List<Typeface>();
            // Typefaces are added in the same order as layout.fonts, so an element's font_idx
            // selects matching entries in both lists.
            foreach (var f in layout.fonts) {
                 FontStyle fs = FontStyles.Normal;
                 FontWeight fw = FontWeights.Normal;
                 FontStretch st = FontStretches.Normal;

                 // Italic codes other than 0, 1 and 2 fall back to Italic.
                 if (f.fontItalic == 0) fs = FontStyles.Normal;
                 else if (f.fontItalic == 1) fs = FontStyles.Italic;
                 else if (f.fontItalic == 2) fs = FontStyles.Oblique;
                 else fs = FontStyles.Italic;

                 // Positive codes are heavier and negative codes lighter; any unlisted code falls
                 // back to Bold.
                 if (f.fontWeight == 0) fw = FontWeights.Normal;
                 else if (f.fontWeight == 1) fw = FontWeights.Medium;
                 else if (f.fontWeight == 2) fw = FontWeights.SemiBold;
                 else if (f.fontWeight == 3) fw = FontWeights.Bold;
                 else if (f.fontWeight == 4) fw = FontWeights.UltraBold;
                 else if (f.fontWeight == 5) fw = FontWeights.Black;
                 else if (f.fontWeight == 6) fw = FontWeights.UltraBlack;
                 else if (f.fontWeight == -1) fw = FontWeights.Light;
                 else if (f.fontWeight == -2) fw = FontWeights.ExtraLight;
                 else if (f.fontWeight == -3) fw = FontWeights.Thin;
                 else fw = FontWeights.Bold;

                 // Negative codes condense and positive codes expand; any unlisted code falls back
                 // to Normal.
                 if (f.fontStretch == 0) st = FontStretches.Normal;
                 else if (f.fontStretch == -1) st = FontStretches.SemiCondensed;
                 else if (f.fontStretch == -2) st = FontStretches.Condensed;
                 else if (f.fontStretch == -3) st = FontStretches.ExtraCondensed;
                 else if (f.fontStretch == -4) st = FontStretches.UltraCondensed;
                 else if (f.fontStretch == 1) st = FontStretches.SemiExpanded;
                 else if (f.fontStretch == 2) st = FontStretches.Expanded;
                 else if (f.fontStretch == 3) st = FontStretches.ExtraExpanded;
                 else if (f.fontStretch == 4) st = FontStretches.UltraExpanded;
                 else st = FontStretches.Normal;

                 var tf = new Typeface(new FontFamily(f.fontName), fs, fw, st);
                 typefaces.Add(tf);
            }

            int fontsCount = layout.fonts.Count;

            foreach (var item in layout.elements) {
                // Elements on page 9999 are drawn on every page.
                if (item.page == pageNumber || item.page == 9999) {
                    if (item.elementType == 1) {
                        // An index past the end of the font list is overwritten with 0 on the
                        // element itself, so the change persists after this render.
                        if (item.font_idx >= fontsCount) item.font_idx = 0;

                        text = new FormattedText(
                            item.txt ?? "",
                            culture,
                            FlowDirection.LeftToRight,
                            typefaces[item.font_idx],
                            layout.fonts[item.font_idx].fontSize * layout.fontscale,
                            layout.fonts[item.font_idx].fontBrush
                        );

                        // hAlign is cast straight to the enum: 0 Left, 1 Right, 2 Center, 3
                        // Justify.
                        text.TextAlignment = (TextAlignment)item.hAlign;

                        // Offset is added before scaling; for example, posX 10, offsetX 5 and
                        // scaleX 2 give x = 30.
                        double x = (item.posX + layout.offsetX) * layout.scaleX;
                        double y = (item.posY + layout.offsetY) * layout.scaleY;

                        dc.DrawText(text, new Point(x, y));
                    }

                    if (item.elementType == 2) {
                        double x1 = (item.posX + layout.offsetX) * layout.scaleX;
                        double y1 = (item.posY + layout.offsetY) * layout.scaleY;
                        double x2 = (item.posX2 + layout.offsetX) * layout.scaleX;
                        double y2 = (item.posY2 + layout.offsetY) * layout.scaleY;

                        // Line thickness is not multiplied by the layout scale, and the pen is
                        // always black.
                        dc.DrawLine(new Pen(Brushes.Black, item.lineThickness), new Point(x1, y1), new Point(x2, y2));
                    }
                }
            }
        }
    }
}
