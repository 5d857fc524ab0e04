/*
 * Defines enumerations for block kinds and debugger control operations.
 */
namespace dorritia
{
    public enum BlockType { Global, Function, Statement, Nest }
    public enum DebugOperation { StepOver, StepIn, StepOut, Run, Pause, Stop }
}
