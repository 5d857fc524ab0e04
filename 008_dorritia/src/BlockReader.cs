/*
 * Declares a callback that takes a char array and two ints and returns an int.
 */
namespace dorritia
{
    public delegate int BlockReader(char[] block, int index, int number);
}
