/*
 * Bundles the mutable state a PDF render pass carries: graphics, document, offset, page number and
 * font.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;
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

	/// <summary>
	/// Writes the lines one under another on A4 pages, as many as they take, and saves the PDF at
	/// path. The fonts come from PDFsharp's own failsafe resolver, which needs none installed.
	/// </summary>
	internal static void WriteLines(string path, string title, IEnumerable<string> lines)
	{
		GlobalFontSettings.FontResolver ??= new FailsafeFontResolver();
		PdfRenderState state = new PdfRenderState { document = new PdfDocument(), font = new XFont("Arial", 9) };
		state.document.Info.Title = title;
		foreach (string line in lines)
		{
			if (state.graphics == null || state.offset > state.pageContext.Height.Point - 50)
			{
				state.graphics?.Dispose();
				state.pageContext = state.document.AddPage();
				state.graphics = XGraphics.FromPdfPage(state.pageContext);
				state.offset = 50;
			}
			state.graphics.DrawString(line, state.font, XBrushes.Black, 40, state.offset);
			state.offset += 13;
		}
		state.graphics?.Dispose();
		state.document.Save(path);
	}
}
