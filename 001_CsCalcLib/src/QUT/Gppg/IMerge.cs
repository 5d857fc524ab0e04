namespace QUT.Gppg
{
    /// <summary>
    /// Lets the parser combine two location spans into one covering both.
    /// </summary>
    public interface IMerge<TSpan>
    {
        TSpan Merge(TSpan last);
    }
}
