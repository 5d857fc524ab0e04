namespace QUT.Gppg
{
    /// <summary>
    /// Merges this span with the later span passed as last, giving one span that covers both
    /// positions.
    /// </summary>
    public interface IMerge<TSpan>
    {
        //######################################################################
        TSpan Merge(TSpan last);
    }
}
