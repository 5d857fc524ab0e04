namespace QUT.Gppg
{
    /// <summary>
    /// Lets the parser combine two location spans into one covering both.
    /// Merges this span with the later span passed as last, giving one span that covers both
    /// positions.
    /// </summary>
    public interface IMerge<TSpan>
    {
        //######################################################################
        TSpan Merge(TSpan last);
    }
}
