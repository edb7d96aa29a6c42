/*
 * Writes a footer as each PDF page ends: the planning date range and method on the left, the
 * generation time and page number on the right, in 8-point gray Helvetica 15 points below the
 * bottom margin.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Ralvenor.Infrastructure.Services
{
    internal class PlanningPageEvent : PdfPageEventHelper
    {
        private readonly DateTime _from;
        private readonly DateTime _to;
        private readonly string _method;
        private BaseFont _bf;

        public PlanningPageEvent(DateTime f, DateTime t, string m)
        {
            _from = f;
            _to = t;
            _method = m;
            // Created once and reused on every page; CP1252 encoding covers the accented letters
            // and dashes in the footer.
            _bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
        }

        public override void OnEndPage(PdfWriter w, Document d)
        {
            PdfContentByte cb = w.DirectContent;
            // Both text calls must stay between BeginText and EndText.
            cb.BeginText();
            cb.SetFontAndSize(_bf, 8);
            cb.SetColorFill(new BaseColor(100, 116, 139));

            cb.ShowTextAligned(Element.ALIGN_LEFT,
                $"Plan de Producción — {_from:dd/MM/yyyy} a {_to:dd/MM/yyyy} — {_method}",
                d.LeftMargin, d.BottomMargin - 15, 0);

            // Right-aligned at the right margin; the clock is read on each page, so the time can
            // differ between pages.
            cb.ShowTextAligned(Element.ALIGN_RIGHT,
                $"Generado: {System.DateTime.Now:dd/MM/yyyy HH:mm} — Pág. {w.PageNumber}",
                d.PageSize.Width - d.RightMargin, d.BottomMargin - 15, 0);

            cb.EndText();
        }
    }
}
