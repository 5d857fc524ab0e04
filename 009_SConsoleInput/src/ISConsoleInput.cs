/*
 * A single entry point that shows a prompt and returns the entered value.
 */
namespace SConsoleInput;
public interface ISConsoleInput
    {
    public string? GetInput (SInputData inputData) ;
    }
