/*
 * Holds a list of choices parsed from strings that are either plain text or text, the separator
 * character and a data part, optionally prefixed by '*' to mark the default. The display texts,
 * the raw strings and the per-item data parts are kept in parallel arrays with the same indexes,
 * which GetSelectionIndex and IsValid use for prefix search and for exact matching filtered by
 * data.
 */
namespace SConsoleInput;
public class SStringItems 
    {
    private string [] _items;
    public string [] Items { get => _items; }

    private string [] _originalItems;
    public string [] OriginalItems { get => _originalItems; } 
    /// <summary>
    /// Data part per item, or null when an item has no separator.
    /// </summary>
    private string[] _dataList;
    public int Count { get => _items.Length; }

    /// <summary>
    /// Stays 0 when no item is starred, so the first item is then the default.
    /// </summary>
    private int _defaultItemIndex = 0;
    public SStringItems (string[] items)
        {
        _originalItems = items;
        int index = -1;
        _dataList = new string [items.Length];
        _items = items
        .Select (v =>
            {
            var parts = v.Split(SConsoleInput.SeparatorChar);
            ++index;
            // The '*' is removed, and the data part as for any item. If several items start
            // with '*', the last one becomes the default.
            if (parts [0].StartsWith ('*'))
                {
                _dataList [index] = parts.Length >= 2 ? parts [1] : null;
                _defaultItemIndex = index;
                return parts [0].Substring (1);
                }
            else
                {
                _dataList [index] = parts.Length >= 2 ? parts [1] : null;
                return parts [0];
                }
            })
        .ToArray ();
        }

    public SStringItems (List<string> items) : this (items.ToArray ())
        { }

    /// <summary>
    /// Gets the selected index of the items.
    /// </summary>
    public int GetSelectionIndex (string input, int startIndex = 0, bool noDefault = false)
        {
        // Example: with items "Apple" and "apricot", "AP" returns 0 and with startIndex 1 returns
        // 1; "" returns the default unless noDefault is set, in which case it matches the first
        // item from startIndex.
        if (!noDefault && input.Length ==  0)
            {
            return _defaultItemIndex;
            }
        int length = input.Length;
        for (int i = startIndex; i < _items.Length; i++)
            {
            string item = _items [i];
            if (length <= item.Length && item.Substring (0, length).Equals (input, StringComparison.OrdinalIgnoreCase))
                {
                return i;
                }
            }
        return -1;
        }

    public bool IsValid (string input, string? data = null)
        {
        int index = -1;
        // Requires exactly one equal item, so two entries with the same name and data both fail.
        return _items.Count (v =>
            {
            ++index;
            return v.Equals (input, StringComparison.OrdinalIgnoreCase) &&
                (data == null || data == _dataList[index]);
            }) == 1;
        }
    public override string ToString ()
        {
        return "(" + string.Join ('/', _items) + ")";
        }
    }
