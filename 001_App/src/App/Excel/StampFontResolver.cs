/*
 * Font source for the PDF stamp text. PDFsharp draws text only with fonts that a resolver hands it,
 * and this one serves the DejaVu Sans file that Debian's fonts-dejavu-core package installs, for
 * every family and style asked for.
 */
using System.IO;
using PdfSharp.Fonts;

namespace App.Excel
{
    internal sealed class StampFontResolver : IFontResolver
    {
        private const string FaceName = "DejaVuSans";
        private const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(FaceName);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(FontPath);
        }
    }
}
