/*
 * Tests two job rules: how TitleControl builds a title from an XML set of title rules and the
 * values typed into its fields, and where Stamp puts its text on a PDF page given its origins,
 * offset, font size and the page rotation. Both tests run their body through Host's Ui helper. The
 * title test shows the control in a form before setting rules and reaches its child controls by
 * name or by Tag. The stamp test stamps one generated PDF per rotation and reads the first stamped
 * letter back with PdfPig.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;
using static StandardPlugin.Tests.Host;

namespace StandardPlugin.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Title_is_built_from_the_chosen_rule_and_its_fields()
        {
            Ui(() =>
            {
                using (Form form = new Form())
                {
                    // Filename supplies the %filename% value used by the File rule and the Scan
                    // rule.
                    TitleControl title = new TitleControl { Filename = "scan7" };
                    form.Controls.Add(title);
                    form.Show();
                    // Two rule sets: File with a single rule, and Doc with three rules that the
                    // variant box selects by index 0, 1 and 2; only Scan has a non-empty sample.
                    title.SetTitleRules("<r><rules name='File'><rule label='filename' definition='%filename%' sample=''/></rules>"
                        + "<rules name='Doc'><rule label='Yearly' definition='%Subject% %YEAR%' sample=''/>"
                        + "<rule label='Versioned' definition='%Subject% %V.X.X%' sample=''/>"
                        + "<rule label='Scan' definition='%filename%_%DATE%' sample='s'/></rules></r>");
                    title.SetRule("File");
                    Assert.Equal("scan7", title.Title);

                    // Doc starts on its first rule, Yearly, and the YEAR field starts at the
                    // current year, so the title is "Report " plus this year until YEAR is set.
                    title.SetRule("Doc");
                    Panel fields = Find<Panel>(title, "panelTitle");
                    Field<TextBox>(fields, "Subject").Text = "Report";
                    Assert.Equal("Report " + DateTime.Now.Year, title.Title);
                    Field<NumericUpDown>(fields, "YEAR").Value = 2020;
                    Assert.Equal("Report 2020", title.Title);

                    // Index 1 selects Versioned; %V.X.X% is filled from the fields tagged V1 and
                    // V2, so 1 and 2 give "V.1.2".
                    Find<ComboBox>(title, "comboBoxVariant").SelectedIndex = 1;
                    Field<TextBox>(fields, "Subject").Text = "Manual";
                    Field<TextBox>(fields, "V1").Text = "1";
                    Field<TextBox>(fields, "V2").Text = "2";
                    Assert.Equal("Manual V.1.2", title.Title);

                    // Index 2 selects Scan: the filename, an underscore and today as yyyyMMdd,
                    // such as "scan7_" plus today's date; its sample attribute fills
                    // textBoxSample.
                    Find<ComboBox>(title, "comboBoxVariant").SelectedIndex = 2;
                    Assert.Equal("scan7_" + DateTime.Now.ToString("yyyyMMdd"), title.Title);
                    Assert.Equal("s", Find<TextBox>(title, "textBoxSample").Text);
                }
            });
        }

        /// <summary>
        /// Returns the single field control of type T whose Tag equals the field name; Single
        /// throws, failing the test, when no control or more than one matches.
        /// </summary>
        static T Field<T>(Panel fields, string tag) where T : Control
        {
            return fields.Controls.OfType<T>().Single(c => (string)c.Tag == tag);
        }

        /// <summary>
        /// Courier 20 pt "AB" is 24 pt wide and 15.72 pt high (ascent 629, descent 157), offsets
        /// 10 mm and 20 mm are 28.35 pt and 56.69 pt; A4 is 595 x 842 pt, turned 90 or 270 degrees
        /// it shows 842 x 595 pt. Positions are where the reader sees the text start.
        /// </summary>
        [Fact]
        public void Stamp_is_placed_by_its_origins_on_the_page_as_the_reader_sees_it()
        {
            // Each case gives the expected start of the first letter's baseline in PdfPig
            // coordinates. For 90 degrees with a far horizontal origin, X is the shown width less
            // the text width less the offset: 842 - 24 - 28.35 = 789.65. For 180 degrees centred,
            // X is half the width less half the text width plus the offset: 297.5 - 12 + 28.35 =
            // 313.85.
            var cases = new[]
            {
                new { Rotation = 0, Horz = Stamp.Origin.near, Vert = Stamp.Origin.far, X = 28.35, Y = 56.69 + 5.24 },
                new { Rotation = 90, Horz = Stamp.Origin.far, Vert = Stamp.Origin.near, X = 842 - 24 - 28.35, Y = 595 - 15.72 - 56.69 + 5.24 },
                new { Rotation = 180, Horz = Stamp.Origin.center, Vert = Stamp.Origin.center, X = 297.5 - 12 + 28.35, Y = 421 - 7.86 - 56.69 + 5.24 },
                new { Rotation = 270, Horz = Stamp.Origin.near, Vert = Stamp.Origin.near, X = 28.35, Y = 595 - 15.72 - 56.69 + 5.24 },
            };
            foreach (var c in cases)
            {
                // Each rotation gets its own file, named after the rotation.
                string pdf = Pdf("placed" + c.Rotation + ".pdf", c.Rotation);
                Stamp stamp = new Stamp { HorzOrigin = c.Horz, VertOrigin = c.Vert, Offset = new System.Drawing.PointF(10, 20), TextSize = 20, Font = Stamp.StandardFont.Courier };
                stamp.Text = "AB";
                // StampPdf writes back to the same path, which is then reopened to read the
                // result.
                stamp.StampPdf(pdf);
                using (PdfDocument doc = PdfDocument.Open(pdf))
                {
                    Page page = doc.GetPage(1);
                    // The stamp's letters are picked by their Courier font name; the first is "A",
                    // so its baseline start is where the stamp starts.
                    Letter first = page.Letters.First(l => l.FontName == "Courier");
                    Assert.Equal(c.Rotation, page.Rotation.Value);
                    // A tolerance of 0.2 pt covers the rounding in the millimetre and font-metric
                    // values above.
                    Assert.Equal(c.X, first.StartBaseLine.X, 0.2);
                    Assert.Equal(c.Y, first.StartBaseLine.Y, 0.2);
                }
            }
            // A file that is no PDF is left as it is.
            string text = Path.Combine(Temp(), "not.pdf");
            // StampPdf must return without throwing on content that is not a PDF, and the file's
            // text must be unchanged.
            File.WriteAllText(text, "text");
            new Stamp().StampPdf(text);
            Assert.Equal("text", File.ReadAllText(text));
        }
    }
}
