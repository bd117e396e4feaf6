/*
 * Bundles the mutable state a PDF render pass carries: graphics, document, offset, page number and
 * font.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Runtime.InteropServices;

static class PdfRenderHelpers
{
	[StructLayout(LayoutKind.Auto)]
	struct PdfRenderState
	{
		public XGraphics graphics;
		public PdfDocument document;
		public double offset;
		public int pageNumber;
		public PdfPage pageContext;
		public XFont font;
	}
}
