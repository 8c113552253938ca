// Stand-in for DevExpress WinForms v19.1 printing (DevExpress.XtraPrinting, .Preview): only the
// members this project calls. A link prints what its grid shows through System.Drawing.Printing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.StandIn;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraPrinting
{
    public interface IPrintingSystem { }

    public class XtraPageSettingsBase
    {
        public bool Landscape { get; set; }
    }

    public class PrintingSystemBase : Component, IPrintingSystem
    {
        public XtraPageSettingsBase PageSettings { get; } = new XtraPageSettingsBase();

        internal PrintDocument Document { get; set; }
    }

    /// <summary>Holds the document a link created; previews it or sends it to the printer.</summary>
    public class PrintingSystem : PrintingSystemBase
    {
        private PrintPreviewFormEx _preview;

        public PrintPreviewFormEx PreviewFormEx => _preview ?? (_preview = new PrintPreviewFormEx { Document = Document });

        public void Print() { Document?.Print(); }
    }

    public class XlsxExportOptions { }

    public class PdfExportOptions { }

    /// <summary>A grid or pivot grid that can hand over the rows and columns it shows.</summary>
    internal interface IPrintableTable
    {
        ExportTable GetExportTable();
        void OnPrintInitialize(PrintingSystemBase printingSystem);
    }

    /// <summary>Prints its Component's shown rows and columns with its page settings.</summary>
    public class PrintableComponentLink : Component
    {
        private readonly PrintingSystem _printingSystem;

        public PrintableComponentLink(PrintingSystem printingSystem) { _printingSystem = printingSystem; }

        public IComponent Component { get; set; }
        public bool Landscape { get; set; }
        public Margins Margins { get; set; } = new Margins(100, 100, 100, 100);
        public bool EnablePageDialog { get; set; }
        public PaperKind PaperKind { get; set; } = PaperKind.A4;

        public void CreateDocument()
        {
            var table = Component as IPrintableTable;
            table?.OnPrintInitialize(_printingSystem);
            var document = new TablePrintDocument(() => table?.GetExportTable() ?? new ExportTable(), this);
            _printingSystem.Document = document;
            _printingSystem.PreviewFormEx.Document = document;
        }

        internal bool IsLandscape => Landscape || _printingSystem.PageSettings.Landscape;

        /// <summary>The page in hundredths of an inch, turned for landscape.</summary>
        internal Size PageSize
        {
            get
            {
                var size = PaperKind == PaperKind.Letter ? new Size(850, 1100) : new Size(827, 1169);
                return IsLandscape ? new Size(size.Height, size.Width) : size;
            }
        }

        internal PageSettings Apply(PageSettings settings)
        {
            settings.Landscape = IsLandscape;
            settings.Margins = Margins;
            var size = settings.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(p => p.Kind == PaperKind);
            if (size != null) settings.PaperSize = size;
            return settings;
        }
    }

    /// <summary>Prints a table on pages laid out as ExportTable.Pages does, the header on every page.</summary>
    internal sealed class TablePrintDocument : PrintDocument
    {
        private readonly Func<ExportTable> _table;
        private readonly PrintableComponentLink _link;
        private ExportTable _current;
        private List<(int[] Columns, List<string[]> Rows)> _pages;
        private double[] _widths;
        private int _page;

        public TablePrintDocument(Func<ExportTable> table, PrintableComponentLink link)
        {
            _table = table;
            _link = link;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            Start();
            _link.Apply(DefaultPageSettings);
        }

        protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
        {
            base.OnQueryPageSettings(e);
            e.PageSettings = _link.Apply(e.PageSettings);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            // Drawn in points: in the printer's default unit (hundredths of an inch) libgdiplus misplaces text and clips it away.
            e.Graphics.PageUnit = GraphicsUnit.Point;
            e.HasMorePages = DrawPage(e.Graphics, e.MarginBounds);
        }

        /// <summary>The pages drawn as pictures, one pixel a hundredth of an inch, without a printer.</summary>
        internal List<Bitmap> RenderPages()
        {
            Start();
            var pages = new List<Bitmap>();
            var size = _link.PageSize;
            var m = _link.Margins;
            bool more;
            do
            {
                var page = new Bitmap(size.Width, size.Height);
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    InPoints(g);
                    more = DrawPage(g, new Rectangle(m.Left, m.Top, size.Width - m.Left - m.Right, size.Height - m.Top - m.Bottom));
                }
                pages.Add(page);
            } while (more);
            return pages;
        }

        private void Start()
        {
            _current = _table();
            _pages = null;
            _page = 0;
        }

        /// <summary>Lets a picture of one pixel a hundredth of an inch be drawn in points (in the unit Point libgdiplus draws a picture's text too small and out of place).</summary>
        private static void InPoints(Graphics g) { g.ScaleTransform(100f / 72, 100f / 72); }

        /// <summary>Draws the next page, in points, within the margins (in hundredths of an inch); true while pages are left.</summary>
        private bool DrawPage(Graphics g, Rectangle margins)
        {
            var bounds = new RectangleF(margins.X * 0.72f, margins.Y * 0.72f, margins.Width * 0.72f, margins.Height * 0.72f);
            // 8 points: a font in world units is drawn to scale (one in points libgdiplus draws a third too big on the printer).
            using (var font = new Font(FontFamily.GenericSansSerif, 8, GraphicsUnit.World))
            using (var bold = new Font(font, FontStyle.Bold))
            {
                var height = font.GetHeight(72) + 4;
                // Measured once, as the preview draws (a little wider than the printer), so both have the same pages.
                if (_pages == null)
                    using (var bitmap = new Bitmap(1, 1))
                    using (var measure = Graphics.FromImage(bitmap))
                    {
                        InPoints(measure);
                        _pages = _current.Pages((text, header) => measure.MeasureString(text ?? "", header ? bold : font).Width + 6, bounds.Width,
                            Math.Max(1, (int)(bounds.Height / height) - 1), out _widths);
                    }
                var (columns, rows) = _pages[_page++];
                var y = bounds.Top;
                Draw(g, _current.Headers, columns, bounds.Left, y, height, bold);
                foreach (var row in rows) Draw(g, row, columns, bounds.Left, y += height, height, font);
            }
            return _page < _pages.Count;
        }

        private void Draw(Graphics g, IList<string> cells, int[] columns, float x, float y, float height, Font font)
        {
            using (var format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter })
                foreach (var c in columns)
                {
                    var cell = new RectangleF(x, y, (float)_widths[c], height);
                    g.DrawRectangle(Pens.Gray, cell.X, cell.Y, cell.Width, cell.Height);
                    g.DrawString(c < cells.Count ? cells[c] ?? "" : "", font, Brushes.Black, RectangleF.Inflate(cell, -2, -1), format);
                    x += cell.Width;
                }
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>
    /// The print preview window: the document's pages one below the other, drawn without a printer,
    /// and a button that prints them.
    /// </summary>
    public class PrintPreviewFormEx : Form
    {
        private readonly FlowLayoutPanel _pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = SystemColors.AppWorkspace };

        public PrintPreviewFormEx()
        {
            Text = "Preview";
            Size = new Size(900, 700);
            var tools = new ToolStrip();
            tools.Items.Add("Print", null, (s, e) => Document?.Print());
            Controls.Add(_pages);
            Controls.Add(tools);
        }

        internal PrintDocument Document { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _pages.Controls.Clear();
            foreach (var page in (Document as TablePrintDocument)?.RenderPages() ?? new List<Bitmap>())
                _pages.Controls.Add(new PictureBox { Image = page, Size = page.Size, Margin = new Padding(10) });
        }
    }
}
