/*
 * Result types for page analysis. PageContentResult carries the color decision, its reason and
 * optional extracted text. PageResult adds the page's size, its rotation and whether the page had
 * no contents.
 */
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    public class PageResult : PageContentResult
    {
        public bool IsEmpty { get; internal set; }

        public PaperSize PaperSize { get; internal set; }

        public int Rotate { get; internal set; }

        /// <summary>
        /// Returns null when the page had no MediaBox size. Otherwise the orientation is flipped
        /// for quarter-turn rotations.
        /// </summary>
        public PaperSize ApplyRotate()
        {
            return PaperSize?.ApplyRotate(Rotate);
        }

        public override string ToString()
        {
            return $"color: {(IsColor?'Y':'N')}, paper: {ApplyRotate()}, remark:{Remark}";
        }
    }

    public class PageContentResult
    {
        public PageContentResult()
        {

        }

        public PageContentResult(bool isColor,string remark = null)
        {
            IsColor = isColor;
            Remark = remark;
        }

        public bool IsColor { get; internal set; }

        /// <summary>
        /// Remark for color decision. 
        /// </summary>
        public string Remark { get; internal set; }

        public StringBuilder Text { get; internal set; }

        internal void MarkAsColor(string remark)
        {
            IsColor = true;
            Remark = remark;
        }

        /// <summary>
        /// The builder is created on the first text added, so Text stays null for content without
        /// text, which callers test before appending.
        /// </summary>
        internal void AddText(string str)
        {
            Text = Text ?? new StringBuilder();
            Text.Append(str);
        }
    }
}
