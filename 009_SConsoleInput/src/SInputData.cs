/*
 * Describes one prompt: its kind, its message, its validation rules and the data each kind needs,
 * and decides whether a text is acceptable. Selection and YesNo prompts hold an SStringItems built
 * from their items, path prompts receive a listing through StringItems from the input loop, and
 * Date and Number prompts hold a calculator whose result string CalcResult exposes. IsValid is the
 * check the input loops call on each keystroke and on Enter; for regex-checked strings it also
 * records a successful match in Match and Matches.
 */
using System.Text.RegularExpressions;
using CsCalcLib;

namespace SConsoleInput;

public class SInputData
    {
    public enum InputType
    {
    String,
    Directory,
    File,
    YesNo,
    Selection,
    Date,
    Number
    }
    /// <summary>
    /// Sets the reference order for converting answers: index 0 "Yes" becomes "1" and index 1 "No"
    /// becomes "0" in the yes/no loop.
    /// </summary>
    public static List<string> YesNo = new List<string> () { "Yes", "No" };

    /// <summary>
    /// Shared by selection items and path listings; it is null for String, Date and Number prompts
    /// unless assigned through StringItems.
    /// </summary>
    SStringItems? _items;
    public InputType Type { get; set; }
    private string _message;
    public string Message { get
            {
            switch (Type)
                {
                case InputType.File:
                    string ext = string.Empty;
                    if (FileExtensions != null)
                        {
                        // Example: FileExtensions {"txt", "csv"} turns "$$" into "(.txt/.csv)";
                        // with no extensions "$$" is simply removed.
                        string [] extensions = FileExtensions.Select(v => "." + v).ToArray();
                        ext = "(" + string.Join('/', extensions) + ")";
                        }
                    return _message.Replace("$$", ext);
                case InputType.YesNo:
                case InputType.Selection:
                    // Lists the choices in place of "$$", e.g. "(Yes/No)".
                    return _message.Replace("$$", _items!.ToString ());
                default:
                    return _message;
                }
            } set => _message = value; }
    public string? BaseDirectory { get; set; }
    public Regex? ValidateRegex { get; set; }
    public bool IsPassword { get; set; }
    public string[]? FileExtensions { get; set; }

    public SStringItems? StringItems { get => _items;  set => _items = value; }
    /// <summary>
    /// These three members dereference _items directly, so they need a selection, yes/no or path
    /// prompt whose list has been set.
    /// </summary>
    public string[]? Items { get => _items!.Items; }
    public string[]? OriginalItems { get => _items!.OriginalItems; }
    public int ItemCount { get => _items!.Count; }

    /// <summary>
    /// Created only by the Date/Number constructor; CalcResult reads its result string, which the
    /// Calculate calls in IsValid feed.
    /// </summary>
    private CalcMain _calcMain;
    public string? CalcResult { get => _calcMain!.ResultString; }
    /// <summary>
    /// Match and Matches change only on a successful regex check and keep their previous values
    /// when a check fails.
    /// </summary>
    public string[]? Matches { get; set; } = new string[0];
    public Match Match { get; private set; } = Match.Empty;

    /// <summary>
    /// Constructor for string type
    /// </summary>
    /// <param name="message">messaage</param>
    /// <param name="isPassword">if true, displayed as '*".</param>
    public SInputData(string message, bool isPassword = false) 
        {
        _items = null;
        _message = message;
        Type = InputType.String;
        IsPassword = isPassword;
        }
    /// <summary>
    /// Context for Yes/No or Selection
    /// </summary>
    /// <param name="items">items to select</param>
    public SInputData (InputType type, string message, params string[] items)
        {
        if (type != InputType.Selection && type != InputType.YesNo)
            {
            throw new ArgumentException("This constructor argument type sholuld be specified with the Selection or YesNo type.");
            }
        _message = message;
        Type = type;
        // Items may carry a leading '*' to mark the default and a data part after the separator
        // character.
        _items = new SStringItems(items);
        }
    public SInputData(InputType type, string message)
        {
        if (type != InputType.Date && type != InputType.Number)
            {
            throw new ArgumentException("This constructor argument type sholuld be specified with the Date or Number type.");
            }
        _message = message;
        Type = type;
        // The calculator is created only here, so only Date and Number prompts can evaluate text.
        _calcMain = new ();
        _items = null;
        }

    /// <summary>
    /// Gets the selected index of the items.
    /// </summary>
    /// <exception cref="InvalidOperationException">(Type != InputType.Selection</exception>
    internal int GetSelectionIndex (string input)
        {
        if (Type != InputType.Selection && Type != InputType.YesNo)
            {
            throw new InvalidOperationException ("This function should be called with the Select or YesNo type.");
            }

        // Empty input yields the default item index rather than -1.
        return _items!.GetSelectionIndex (input);
        }

    /// <summary>
    /// check if the input is vaild or not
    /// </summary>
    internal bool IsValid (string input, ISConsoleInputManager? consoleInputManager)
        {
        switch (Type)
            {
            case InputType.String:
                if (ValidateRegex != null)
                    {
                    var m = ValidateRegex!.Match (input);
                    // The match must cover the whole input: for the pattern \d+ the text "a12"
                    // finds "12" at index 1 and is rejected.
                    bool isSuccess = (m.Success && m.Index == 0 && m.Length == input.Length);
                    if (!isSuccess)
                        {
                        return false;
                        }
                    Match = m;
                    int count = m.Groups.Count;
                    // Group 0 holds the whole text, so Matches has one element more than the
                    // pattern has capture groups.
                    Matches = new string [count];
                    for (int i = 0; i < count; i++)
                        Matches! [i] = m.Groups [i].Value;
                    return true;
                    }
                return true;
            case InputType.YesNo:
                return _items! .IsValid (input);
            case InputType.Selection:
                return _items! .IsValid (input);
            case InputType.File:
                // The name must first be a listed file entry (data "f") before its extension is
                // checked.
                if (_items!.IsValid (input, "f") == false)
                    return false;
                if (FileExtensions == null)
                    return true;
                bool ret = false;
                var extension = Path.GetExtension (input);
                if (extension.StartsWith ("."))
                    {
                    extension = extension.Substring(1);
                    }
                foreach (var ext in FileExtensions!)
                    {
                    // Compared without the dot and ignoring case, so "Report.TXT" passes for
                    // "txt".
                    if (extension.Equals (ext, StringComparison.OrdinalIgnoreCase))
                        {
                        ret = true;
                        break;
                        }
                    }

                return ret;
            case InputType.Directory:
                return _items!.IsValid (input, "d");
            case InputType.Date:
                {
                // Date calls Calculate with true and accepts only a DateTime result; Number below
                // calls it with false and accepts only a decimal.
                var result = _calcMain.Calculate(input, true);
                return result is DateTime;
                }
            case InputType.Number:
                {
                var result = _calcMain.Calculate(input, false);
                return result is decimal;
                }
            default:
                return false;
            }
        }
    }
