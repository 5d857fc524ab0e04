using System.Windows;
using SSys;

namespace SCalcTextBox
{
    /// <summary>
    /// A selection from pos to endPos; either one may be the larger.
    /// </summary>
    public class Selection
    {
        internal int StartPos
        {
            get { return pos <= endPos ? pos : endPos; }
        }

        internal int EndPos
        {
            get { return endPos < pos ? pos : endPos; }
        }

        public int pos;

        public int endPos;

        public bool IsSelected
        {
            get
            {
                return StartPos != EndPos;
            }
        }

        public bool HitTest(int p)
        {
            // Uses a half-open range: with a selection of 2..5, positions 2, 3 and 4 hit but 5
            // does not.
            return p >= StartPos && p < EndPos;
        }

        /// <summary>
        /// Equal only when pos and endPos match in the same order, so 2..5 and 5..2 differ; null
        /// and other types are not equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is Selection sel && this.pos == sel.pos && this.endPos == sel.endPos;
        }

        public override int GetHashCode()
        {
            return this.pos ^ this.endPos;
        }

        public Selection Clone()
        {
            return new Selection{ pos=this.pos, endPos=this.endPos};
        }
    }
}
