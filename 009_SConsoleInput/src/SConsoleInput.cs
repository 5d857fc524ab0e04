/*
 * Drives interactive console prompts. GetInput prints the message from SInputData and dispatches
 * on its Type; most types then run a key-by-key loop that reads keys without echo, edits a
 * StringBuilder and redraws the current line after each handled key. Validation and completion are
 * delegated to SInputData.IsValid and GetSelectionIndex, which use the SStringItems list it holds.
 * Path input also relies on the ISConsoleInputManager to list entries, rebuild the buffer and
 * switch the working directory, and it swaps a fresh listing into inputData.StringItems whenever
 * the typed path crosses a separator. Enter returns only once the text validates, and Escape
 * leaves a loop with an empty string.
 */
using System.Text;

namespace SConsoleInput;
public class SConsoleInput : ISConsoleInput
    {
    /// <summary>
    /// Splits an item's display text from its data part when SStringItems parses items; the path
    /// loop and SInputData check that data part against "d" and "f".
    /// </summary>
    public const char SeparatorChar = 'Ψ';
    /// <summary>
    /// Null is accepted, but Directory and File prompts dereference it directly in GetPathInput, so
    /// those types need a manager; other types only pass it on to IsValid.
    /// </summary>
    ISConsoleInputManager? _consoleInputManager; 
    public SConsoleInput (ISConsoleInputManager ? consoleInputManager = null)
        {
        _consoleInputManager = consoleInputManager;
        }

    public ISConsoleInputManager? ConsoleInputManager { get => _consoleInputManager; set => _consoleInputManager = value; }

    /// <summary>
    /// Characters, besides letters and digits, that the selection and path loops accept into the
    /// buffer; any other printable key is ignored there.
    /// </summary>
    const string s_validCharacters = "-_/=!#$%&<>?,()[]{}|~^@.\\ :;+*";
    /// <summary>
    /// Keys that the string and date/number loops skip without changing the buffer or redrawing;
    /// the selection and path loops use several of them for navigation instead.
    /// </summary>
    List<ConsoleKey> _invalidStringKeys = new () { ConsoleKey.RightArrow, ConsoleKey.DownArrow, ConsoleKey.UpArrow, ConsoleKey.PageDown, ConsoleKey.PageUp, ConsoleKey.Insert, ConsoleKey.End, ConsoleKey.Tab };

    /// <summary>
    /// GetInput
    /// </summary>
    /// <param name="inputData"></param>
    /// <returns>Input value or null(canceled)</returns>
    public string? GetInput (SInputData inputData)
        {
        // The message goes on its own line first, so the input loops below only ever rewrite the
        // line after it.
        Console.WriteLine (inputData.Message);
        // Directory and File share one loop, as do Date and Number; within each pair the type
        // changes only the listing filter or the validation.
        switch (inputData.Type)
            {
            case SInputData.InputType.String:
                return GetStringInput (inputData);
            case SInputData.InputType.YesNo:
                return GetYesNoInput (inputData);
            case SInputData.InputType.Selection:
                return GetSelectionInput (inputData);
            case SInputData.InputType.Directory:
            case SInputData.InputType.File:
                return GetPathInput (inputData); 
            case SInputData.InputType.Date:
            case SInputData.InputType.Number:
                return GetDateNumberInput(inputData);
            }
        // Reached only for a Type value outside the enum's named members.
        return null;
        }

    private string? GetStringInput (SInputData inputData)
        {
        // Without a regex or masking there is nothing to check per key, so the plain line reader
        // is used and its result, including null at end of input, is returned as is.
        if (inputData.ValidateRegex == null && inputData.IsPassword == false)
            {
            return Console.ReadLine();
            }
        else
            {
            StringBuilder sb = new StringBuilder ();
            // Draws the empty prompt with the '>' marker before the first key arrives.
            ClearCurrentConsoleLine (true);
            while (true)
                {
                // Reads without echo; every visible character comes from the redraw at the end of
                // the loop.
                ConsoleKeyInfo key = Console.ReadKey (true);
                char keyChar = key.KeyChar;
                if (key.Key == ConsoleKey.Enter)
                    {
                    // An invalid Enter neither returns nor alters the buffer; the loop falls
                    // through to the redraw, which shows the '!' marker.
                    if (inputData.IsValid(sb.ToString(), _consoleInputManager))
                        {
                        Console.WriteLine();
                        return sb.ToString ();
                        }
                    }
                else if (key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.LeftArrow)
                    {
                    // Backspace and LeftArrow both delete the last character; there is no cursor
                    // inside the text, so editing always happens at the end.
                    if (sb.Length > 0)
                        sb.Remove (sb.Length - 1, 1);
                    }
                else if (key.Key == ConsoleKey.Home)
                    {
                    // Home discards the whole entry.
                    sb.Clear ();
                    }
                else if (_invalidStringKeys.IndexOf (key.Key) >= 0)
                    {
                    // Skips the redraw too, so these keys leave the screen untouched.
                    continue;
                    }
                else if (key.Key == ConsoleKey.Escape)
                    {
                    // Cancel leaves the loop and returns an empty string rather than the partial
                    // text.
                    break;
                    }
                else
                    {
                    // The character of any other key is appended without filtering, unlike in the
                    // selection loop.
                    sb.Append (keyChar);
                    }
                // IsValid runs on every edit so the marker shows whether the current text would be
                // accepted; with a regex, each success also refreshes Match and Matches.
                ClearCurrentConsoleLine (inputData.IsValid(sb.ToString(), _consoleInputManager));
                if (inputData.IsPassword == true)
                    {
                    // Masks the text with one '*' per character, so "abc" is drawn as "***".
                    Console.Write (new string ('*', sb.Length));
                    }
                else
                    {
                    Console.Write (sb.ToString ());
                    }

                }
            }
        return String.Empty; 
        }
    /// <summary>
    /// Uses the same editing rules as the string loop, but the text is an expression checked by the
    /// calculator held in inputData.
    /// </summary>
    private string? GetDateNumberInput(SInputData inputData)
        {
        StringBuilder sb = new StringBuilder();
        ClearCurrentConsoleLine(true);
        while (true)
            {
            ConsoleKeyInfo key = Console.ReadKey(true);
            char keyChar = key.KeyChar;
            if (key.Key == ConsoleKey.Enter)
                {
                if (inputData.IsValid(sb.ToString(), _consoleInputManager))
                    {
                    Console.WriteLine();
                    // Returns the result string the calculator holds after IsValid evaluated this
                    // text, not the typed expression itself.
                    return inputData.CalcResult;
                    }
                }
            else if (key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.LeftArrow)
                {
                if (sb.Length > 0)
                    sb.Remove(sb.Length - 1, 1);
                }
            else if (key.Key == ConsoleKey.Home)
                {
                sb.Clear();
                }
            else if (_invalidStringKeys.IndexOf(key.Key) >= 0)
                {
                continue;
                }
            else if (key.Key == ConsoleKey.Escape)
                {
                break;
                }
            else
                {
                sb.Append(keyChar);
                }
            // Passes CalcResult so the evaluated value of the latest text is drawn before the
            // marker, followed by the raw text.
            ClearCurrentConsoleLine(inputData.IsValid(sb.ToString(), _consoleInputManager), inputData.CalcResult);
            Console.Write(sb.ToString());
            }
        return String.Empty;
        }

    /// <summary>
    /// Reuses the selection loop and converts its answer into a flag string.
    /// </summary>
    string? GetYesNoInput (SInputData inputData)
        {
        string? input = GetSelectionInput (inputData);
        // Null, or the empty string from Escape, passes through unconverted.
        if (input == null || input.Length == 0)
            {
            return input;
            }
        // The answer is looked up in the static YesNo list: "Yes" is index 0 and becomes "1", and
        // "No" is index 1 and becomes "0".
        return (1 - SInputData.YesNo.IndexOf (input)).ToString ();
        }

    private string? GetSelectionInput (SInputData inputData)
        {
        StringBuilder sb = new StringBuilder ();
        // Tracks the item last reached by arrows, Tab or Enter; -1 means none yet, so the first
        // Down picks item 0 and the first Up picks the last item.
        int selection = -1;
        ClearCurrentConsoleLine (true);
        while (true)
            {
            ConsoleKeyInfo key = Console.ReadKey (true);
            char keyChar = key.KeyChar;
            if (key.Key == ConsoleKey.Enter)
                {
                // Resolves the typed prefix to the first item starting with it, ignoring case;
                // empty text resolves to the default item, so Enter on an empty line accepts the
                // default.
                selection = inputData.GetSelectionIndex(sb.ToString());
                if (selection >= 0)
                    {
                    // Replaces the prefix with the full item text, e.g. "ba" becomes "Banana" when
                    // that is the first item with that prefix.
                    sb = new StringBuilder (inputData.Items! [selection]);
                    ClearCurrentConsoleLine (true);
                    Console.Write (sb.ToString ());
                    }
                // Accepts only text equal to exactly one item ignoring case, then returns the
                // list's own spelling, so with items "Apple" and "Banana" typing "BANANA" returns
                // "Banana".
                if (inputData.IsValid(sb.ToString(), _consoleInputManager))
                    {
                    Console.WriteLine ();
                    return inputData.Items! [inputData.GetSelectionIndex (sb.ToString ())];
                    }
                }
            else if (char.IsLetterOrDigit (keyChar) || s_validCharacters.Contains (keyChar))
                {
                // This branch precedes the Backspace branch, which still works because the
                // backspace character is neither a letter, a digit nor listed.
                sb.Append (keyChar);
                }
            else if (key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.LeftArrow)
                {
                if (sb.Length > 0)
                    sb.Remove (sb.Length - 1, 1);
                }
            else if (key.Key == ConsoleKey.Tab || key.Key == ConsoleKey.RightArrow)
                {
                // Tab and RightArrow complete the prefix to the first matching item but leave a
                // prefix that matches nothing unchanged.
                selection = inputData.GetSelectionIndex(sb.ToString());
                if (selection >= 0)
                    {
                    sb = new StringBuilder (inputData.Items! [selection]);
                    }

                }
            else if (key.Key == ConsoleKey.DownArrow)
                {
                // Wraps from the last item back to the first.
                if (selection >= inputData.ItemCount - 1)
                    {
                    selection = 0;
                    }
                else
                    {
                    selection++;
                    }
                // Arrow navigation overwrites whatever was typed with the item text.
                sb = new StringBuilder (inputData.Items! [selection]);
                }
            else if (key.Key == ConsoleKey.UpArrow)
                {
                // Wraps to the last item; this is also taken when nothing was selected yet.
                if (selection <= 0)
                    {
                    selection = inputData.ItemCount - 1;
                    }
                else
                    {
                    selection--;
                    }
                sb = new StringBuilder (inputData.Items! [selection]);
                }
            else if (key.Key == ConsoleKey.Escape)
                {
                break;
                }
            // The marker shows whether the text is a prefix of some item (empty text counts, as it
            // maps to the default), not whether Enter would accept it.
            ClearCurrentConsoleLine (inputData.GetSelectionIndex(sb.ToString()) >= 0);
            Console.Write (sb.ToString ());
            }
        return String.Empty;
        }

    private string? GetPathInput (SInputData inputData)
        {
        // Switches the working directory to BaseDirectory while the prompt runs; the returned
        // previous directory is restored on both the Enter and the Escape exits.
        string beforeCurrentDirectory = _consoleInputManager!.SetTemporaryCurrentDirectory (inputData.BaseDirectory);

        bool isDirectoryOnly = inputData.Type == SInputData.InputType.Directory;
        StringBuilder sb = new StringBuilder ();
        // Holds the text that Tab completion searches with; Tab itself never updates it, so
        // repeated Tab presses keep cycling through matches of the same typed prefix.
        string beforeString = String.Empty; 
        int selection = -1;
        // The listing is also stored in inputData, because IsValid checks names against
        // inputData's items.
        var stringItems = _consoleInputManager.GetFileList (".", isDirectoryOnly, inputData.FileExtensions!);
        inputData.StringItems = stringItems;
        ClearCurrentConsoleLine (true);
        while (true)
            {
            ConsoleKeyInfo key = Console.ReadKey (true);
            char keyChar = key.KeyChar;
            if (key.Key == ConsoleKey.Enter)
                {
                string pathAndFileName = sb.ToString ();
                // Only the last segment is validated, against the listing of the directory
                // currently typed.
                string fileName = Path.GetFileName (pathAndFileName);
                if (inputData.IsValid(fileName, _consoleInputManager))
                    {
                    Console.WriteLine ();
                    // Each of these two checks removes one trailing '/' or '\\', once before and
                    // once after the manager resolves the full path.
                    if (pathAndFileName.EndsWith ('/') || pathAndFileName.EndsWith ('\\'))
                        {
                        pathAndFileName = pathAndFileName.Substring (0, pathAndFileName.Length - 1);
                        }
                    pathAndFileName = _consoleInputManager.GetFullPath (pathAndFileName);
                    if (pathAndFileName.EndsWith('/') || pathAndFileName.EndsWith ('\\'))
                        {
                        pathAndFileName = pathAndFileName.Substring (0, pathAndFileName.Length - 1);
                        }
                    _consoleInputManager.RestoreTemporaryCurrentDirectory (beforeCurrentDirectory);
                    return pathAndFileName;
                    }
                }
            else if (char.IsLetterOrDigit (keyChar) || s_validCharacters.Contains (keyChar))
                {
                string path = System.IO.Path.GetFileName(sb.ToString());
                // A separator is accepted only when the current segment names a directory entry
                // (data "d") in the listing; the listing is then reloaded for the new prefix and
                // selection is reset, since the old indexes no longer apply.
                if (keyChar == '/' || keyChar == '\\')
                    {
                    if (inputData.StringItems!.IsValid (path, "d") == true)
                        {
                        sb.Append (keyChar);
                        beforeString = sb.ToString ();
                        stringItems = _consoleInputManager.GetFileList(sb.ToString (), isDirectoryOnly, inputData.FileExtensions!);
                        inputData.StringItems = stringItems;
                        selection = -1;
                        }
                    }
                else
                    {
                    sb.Append (keyChar);
                    beforeString = sb.ToString ();
                    }
                }
            else if (key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.LeftArrow)
                {
                if (sb.Length > 0)
                    {
                    char ch = sb [sb.Length - 1];
                    sb.Remove (sb.Length - 1, 1);
                    beforeString = sb.ToString ();

                    // Deleting a separator moves back up one level, so the listing is reloaded
                    // from the shortened text.
                    if (ch == '/' || ch == '\\')
                        {
                        stringItems = _consoleInputManager.GetFileList(sb.ToString (), isDirectoryOnly, inputData.FileExtensions!);
                        inputData.StringItems = stringItems;
                        selection = -1;
                        }
                    }
                }
            else if (key.Key == ConsoleKey.Tab)
                {
                if (sb.Length > 0)
                    {
                    // Example: with "do" typed and entries "docs" and "downloads", the first Tab
                    // searches from 0 and picks docs, the next searches from 1 and picks
                    // downloads, and the next finds nothing from 2, so it falls back to searching
                    // from 0 and picks docs again.
                    string path = Path.GetFileName(beforeString);

                    // The first search starts after the current selection with noDefault set, so
                    // an empty segment matches each entry in turn instead of jumping to the
                    // default.
                    int index = stringItems.GetSelectionIndex(path, selection + 1, true);
                    if (index < 0)
                        {
                        index = stringItems.GetSelectionIndex(path, 0, false);
                        if (index >= 0)
                            selection = index;
                        }
                    else
                        selection = index;

                    // The manager rebuilds the buffer from the chosen entry; when nothing matched
                    // and selection is still -1, the buffer stays as it was.
                    if (selection >= 0)
                        sb = _consoleInputManager.GetNewPathStringBuilder(sb, stringItems, selection);
                    }

                }
            else if (key.Key == ConsoleKey.RightArrow)
                {
                if (sb.Length > 0)
                    {
                    // Unlike Tab, RightArrow searches with the live text and always from the first
                    // entry.
                    string path = Path.GetFileName(sb.ToString());
                    selection = stringItems.GetSelectionIndex(path, 0, false);
                    if (selection >= 0)
                        {
                        sb = _consoleInputManager.GetNewPathStringBuilder(sb, stringItems, selection);
                        // The directory check uses the segment as typed before completion, so '/'
                        // is appended and the listing entered only when that segment already
                        // equals a directory name; otherwise a second RightArrow is needed after
                        // completing it.
                        if (inputData.StringItems!.IsValid(path, "d") == true)
                            {
                            sb.Append ('/');
                            beforeString = sb.ToString ();
                            stringItems = _consoleInputManager.GetFileList(sb.ToString (), isDirectoryOnly, inputData.FileExtensions!);
                            inputData.StringItems = stringItems;
                            selection = -1;
                            }
                        }
                    }
                }
            else if (key.Key == ConsoleKey.DownArrow)
                {
                // Cycles through the listing with wrap-around; the picked name becomes
                // beforeString, so a following Tab searches from it.
                if (selection >= stringItems.Count - 1)
                    {
                    selection = 0;
                    }
                else
                    {
                    selection++;
                    }
                sb = _consoleInputManager.GetNewPathStringBuilder(sb, stringItems, selection);
                beforeString = sb.ToString ();
                }
            else if (key.Key == ConsoleKey.UpArrow)
                {
                if (selection <= 0)
                    {
                    selection = stringItems.Count - 1;
                    }
                else
                    {
                    selection--;
                    }
                sb = _consoleInputManager.GetNewPathStringBuilder(sb, stringItems, selection);
                beforeString = sb.ToString ();
                }
            else if (key.Key == ConsoleKey.Escape)
                {
                break;
                }
            // The marker reflects IsValid on the last segment, which is the same check Enter
            // applies.
            ClearCurrentConsoleLine (inputData.IsValid(System.IO.Path.GetFileName(sb.ToString()), _consoleInputManager));
            Console.Write (sb.ToString ());
            }
        // On the Escape exit the directory is restored here, and an empty string signals the
        // cancel.
        _consoleInputManager.RestoreTemporaryCurrentDirectory (beforeCurrentDirectory);
        return String.Empty;
        }

    /// <summary>
    /// Blanks the line with one space fewer than the window width so the cursor does not wrap to
    /// the next line, then draws the optional result and a marker, '&gt;' when valid and '!' when
    /// not; for example (true, "42") leaves "42 &gt;".
    /// </summary>
    public static void ClearCurrentConsoleLine (bool isValidate, string? result = null)
        {
        Console.Write ('\r');
        Console.Write (new string (' ', Console.WindowWidth -1));
        Console.Write ("\r" + (result != null ? result + " " : string.Empty) + (isValidate ? '>' : '!'));
        }
    }
